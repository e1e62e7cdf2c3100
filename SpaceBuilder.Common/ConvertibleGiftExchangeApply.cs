/*
 * Holds one user's application to exchange a convertible gift. Identifiers, status, price, count
 * and timestamps are plain properties. The consignee's name, phone and address, and the reply
 * text, live in the inherited extended-attribute store under fixed string keys.
 */
using System;

namespace SpaceBuilder.Common
{
    public class ConvertibleGiftExchangeApply : ExtendedAttributes
    {
        public int ApplyID { get; set; }
        public int GiftID { get; set; }
        public int UserID { get; set; }
        public string UserDisplayName { get; set; }
        public ConvertibleGiftExchangeApplyStatuses ApplyStatus { get; set; }
        public int Price { get; set; }
        public int TotalCount { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastModified { get; set; }
        /// <summary>
        /// These four properties pass string.Empty as the default when reading the attribute. Their
        /// key strings must stay as they are, or values saved under the old keys are no longer
        /// found.
        /// </summary>
        public string Consignee
        {
            get { return GetExtendedAttribute<string>("Consignee", string.Empty); }
            set { SetExtendedAttribute("Consignee", value); }
        }
        public string ConsigneePhone
        {
            get { return GetExtendedAttribute<string>("ConsigneePhone", string.Empty); }
            set { SetExtendedAttribute("ConsigneePhone", value); }
        }
        public string ConsigneeAddress
        {
            get { return GetExtendedAttribute<string>("ConsigneeAddress", string.Empty); }
            set { SetExtendedAttribute("ConsigneeAddress", value); }
        }
        public string ReplyBody
        {
            get { return GetExtendedAttribute<string>("ReplyBody", string.Empty); }
            set { SetExtendedAttribute("ReplyBody", value); }
        }

    }
}
