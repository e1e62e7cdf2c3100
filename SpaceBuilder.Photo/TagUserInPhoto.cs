/*
 * Serializable record of one user tag on a photo. It holds the tagged user's ID and display name,
 * the photo's ThreadID, the operator's ID and the tagged area. Every property is a plain field
 * accessor with no checks, so zero, negative or inconsistent values are stored exactly as given.
 */
using System;

using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// 用户在此照片内标记
    /// </summary>
    [Serializable]
    public class TagUserInPhoto : SPBEntity
    {
        /// <summary>
        /// 0 until assigned.
        /// </summary>
        private int id = 0;
        public int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// 被标记的用户
        /// </summary>
        private int userID = 0;
        public int UserID
        {
            get { return this.userID; }
            set { this.userID = value; }
        }

        /// <summary>
        /// Has no initializer, so it is null until set, unlike the numeric fields, which start at
        /// 0.
        /// </summary>
        private string displayName;
        public string DisplayName
        {
            get { return this.displayName; }
            set { this.displayName = value; }
        }


        /// <summary>
        /// 照片编号
        /// </summary>
        private int threadID = 0;
        public int ThreadID
        {
            get { return this.threadID; }
            set { this.threadID = value; }
        }

        /// <summary>
        /// 操作人
        /// </summary>
        private int operatorUserID = 0;
        public int OperatorUserID
        {
            get { return this.operatorUserID; }
            set { this.operatorUserID = value; }
        }

        /// <summary>
        /// 标记的位置：X轴
        /// </summary>
        private int areaX = 0;
        /// <summary>
        /// AreaX, AreaY, AreaWidth and AreaHeight are plain ints; this class sets no unit or range
        /// for them and does not relate them to the photo's size.
        /// </summary>
        public int AreaX
        {
            get { return this.areaX; }
            set { this.areaX = value; }
        }

        /// <summary>
        /// 标记的位置：Y轴
        /// </summary>
        private int areaY = 0;
        public int AreaY
        {
            get { return this.areaY; }
            set { this.areaY = value; }
        }

        /// <summary>
        /// 标记的大小：宽度
        /// </summary>
        private int areaWidth = 0;
        public int AreaWidth
        {
            get { return this.areaWidth; }
            set { this.areaWidth = value; }
        }

        /// <summary>
        /// 标记的大小：高度
        /// </summary>
        private int areaHeight = 0;
        public int AreaHeight
        {
            get { return this.areaHeight; }
            set { this.areaHeight = value; }
        }
    }
}
