#region Using
using System.Data.SqlClient;
#endregion

namespace SpaceBuilder.Common
{
 /// <summary>
 /// CSV类型
 /// </summary>
 public enum CSVTypes
 {
     /// <summary>
     /// 中文
     /// </summary>
     Outlook_CN = 11,

     /// <summary>
     /// 中文速递
     /// </summary>
     OutlookExpress_CN = 21
 }

  /// <summary>
 /// 联系人条目与CSV的映射
 /// </summary>
 public enum ContactItemMappedCSV
 {
     /// <summary>
     /// 昵称取姓+名
     /// </summary>
     New_DisplayName_Lastname = 11,

     /// <summary>
     /// 昵称取名+姓
     /// </summary>
     New_DisplayName_Firstname = 12,

     /// <summary>
     /// 昵称
     /// </summary>
     Nickname = 13,

     /// <summary>
     /// 生日
     /// </summary>
     Birthday = 14,

     /// <summary>
     /// 性别
     /// </summary>
     Gender = 15,

     /// <summary>
     /// 电子邮件
     /// </summary>
     PersonEmail = 21,

     /// <summary>
     /// 手机
     /// </summary>
     Mobile = 31,

     /// <summary>
     /// 家庭电话
     /// </summary>
     HomeTel = 32,

     /// <summary>
     /// 家庭传真
     /// </summary>
     HomeFax = 33,

     /// <summary>
     /// 家庭地址_国家
     /// </summary>
     New_PersonArea_Country = 41,

     /// <summary>
     /// 家庭地址_省
     /// </summary>
     New_PersonArea_Province = 42,

     /// <summary>
     /// 家庭地址_市
     /// </summary>
     New_PersonArea_City = 43,

     /// <summary>
     /// 家庭地址
     /// </summary>
     PersonAddress = 44,

     /// <summary>
     /// 家庭邮编
     /// </summary>
     PersonPostcode = 45, 

     /// <summary>
     /// 个人主页
     /// </summary>
     PersonWebAddress = 51,

     /// <summary>
     /// 职务
     /// </summary>
     Title = 111,

     /// <summary>
     /// 组织名称
     /// </summary>
     CompanyName = 112,

     /// <summary>
     /// 工作电话
     /// </summary>
     WorkTel = 121,

     /// <summary>
     /// 传真
     /// </summary>
     CompanyFax = 122,

     /// <summary>
     /// 工作地点_国家
     /// </summary>
     New_CompanyArea_Country = 131,

     /// <summary>
     /// 工作地点_省
     /// </summary>
     New_CompanyArea_Province = 132,

     /// <summary>
     /// 工作地点_市
     /// </summary>
     New_CompanyArea_City = 133,

     /// <summary>
     /// 工作地点
     /// </summary>
     CompanyAddress = 134,

     /// <summary>
     /// 工作地点_邮编
     /// </summary>
     CompanyPostcode = 135,

     /// <summary>
     /// 公司主页
     /// </summary>
     CompanyWebAddress = 141,

     /// <summary>
     /// 备注
     /// </summary>
     Remark = 211
 }
  /// <summary>
 /// 联系人来源
 /// </summary>
 public enum ContactSources
 {
     /// <summary>
     /// 单个创建的
     /// </summary>
     SingleCreate = 0,

     /// <summary>
     /// 从VCard导入生成的
     /// </summary>
     ImportFromVCard = 1,

     /// <summary>
     /// 从CSV导入生成的
     /// </summary>
     ImportFromCSV = 2
 }

  /// <summary>
    /// ContactsgSortBy排序类型
    /// </summary>
    public enum ContactsSortBy
    {
        /// <summary>
        /// 按昵称
        /// </summary>
        DisplayName = 11,

        /// <summary>
        /// 按时间
        /// </summary>
        DateCreated = 21
    }
}
