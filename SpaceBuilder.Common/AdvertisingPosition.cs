#region Using
using System;

#endregion

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 广告位置实体类
    /// </summary>
    [Serializable]
    public class AdvertisingPosition : SPBEntity,IComparable
    {
        private string positionCode;
        /// <summary>
        /// 获取或设置 广告位置编码
        /// </summary>
        /// <value>广告位置编码。</value>
        public string PositionCode
        {
            get { return this.positionCode; }
            set { this.positionCode = value; }
        }

        private int presentAreaID;
        /// <summary>
        /// 获取或设置 广告显示区域
        /// </summary>
        /// <value>广告显示区域。</value>
        public int PresentAreaID
        {
            get { return this.presentAreaID; }
            set { this.presentAreaID = value; }
        }

        /// <summary>
        /// Width and Height both default to 100.
        /// </summary>
        private int width = 100;
        /// <summary>
        /// 获取或设置 宽度
        /// </summary>
        /// <value>宽度。</value>
        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        private int height = 100;
        /// <summary>
        /// 获取或设置 高度
        /// </summary>
        /// <value>高度。</value>
        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        private string description = String.Empty;
        /// <summary>
        /// 获取或设置 描述
        /// </summary>
        /// <value>描述。</value>
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        /// <summary>
        /// This is the number of ads the slot can hold. It defaults to 5 and is checked by
        /// CanAddAdvertisings.
        /// </summary>
        private int maximum = 5;
        /// <summary>
        /// 获取或设置 容纳广告条数
        /// </summary>
        /// <value>容纳广告条数。</value>
        public int Maximum
        {
            get { return this.maximum; }
            set { this.maximum = value; }
        }

        private int useredAdvertisings = 0;
        /// <summary>
        /// 获取或设置 已使用广告数
        /// </summary>
        /// <value>已使用广告数。</value>
        public int UseredAdvertisings
        {
            get { return useredAdvertisings; }
            set { useredAdvertisings = value; }
        }

        /// <summary>
        /// 是否还能添加告数
        /// </summary>
        /// <returns></returns>
        public bool CanAddAdvertisings()
        {
            // The check is strictly less-than. For example, 4 used of 5 allows one more and 5 of 5
            // allows none. A Maximum of 0 blocks all ads unless the used count is negative.
            if (this.UseredAdvertisings < this.Maximum)
                return true;
            else
                return false;
        }

        private bool allowSystem = true;

        /// <summary>
        /// 获取或设置 允许管理员/租户系统广告。
        /// </summary>
        /// <value><see cref="bool" /></value>
        public bool AllowSystem
        {
            get { return allowSystem; }
            set { allowSystem = value; }
        }

        private string imageUrl = String.Empty;
        /// <summary>
        /// 获取或设置 广告位示例图地址
        /// </summary>
        /// <value>广告位示例图地址。</value>
        public string ImageUrl
        {
            get { return this.imageUrl; }
            set { this.imageUrl = value; }
        }
     
        #region IComparable Members

        /// <summary>
        /// Orders positions by PositionCode, compared ordinally as Equals compares it; -1 for a
        /// non-AdvertisingPosition object.
        /// </summary>
        public int CompareTo(object obj)
        {
            
            AdvertisingPosition p = obj as AdvertisingPosition;
            if (p != null)
            {
                return string.CompareOrdinal(this.PositionCode, p.PositionCode);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Identity is PositionCode alone, using case-sensitive string equality. Two positions with
        /// null codes count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            AdvertisingPosition p = obj as AdvertisingPosition;
            if (p != null && p.PositionCode == this.PositionCode)
                return true;
            else
                return false;
        }

        /// <summary>
        /// From PositionCode alone, so that positions Equals matches hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.PositionCode == null ? 0 : this.PositionCode.GetHashCode();
        }
        #endregion
    }
}
