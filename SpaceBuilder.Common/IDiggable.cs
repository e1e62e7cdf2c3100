/*
 * Contract for items that count diggs: a stored total, a separate display count, recording a
 * digger, and a per-user check.
 */
namespace SpaceBuilder.Common
{
    public interface IDiggable
    {
        //所有挖朋友的总和
        int DiggerCount { get; set; }

        //表示日志 的DiggerCount的缓存, 只有前台页面用于显示的才事实统计，以免给数据库增大量后台读写压力
        int StageDiggerCount { get; set; }

        void Digg(Digger digger);

        bool HasDigged(int userID, int itemID);  //判断用户是否已经挖了用户/群组/日志等
    }
}
