-- The tags of one item, as UserTagDataProvider (SqlUserTagDataProvider.GetUserTagsOfItem) reads
-- them from the item kind's {prefix}_{key}sInUserTags table (ItemID, TagName), which the part that
-- owns the items creates.

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_UserTags_GetByItemID $$
CREATE PROCEDURE spb_UserTags_GetByItemID(IN `@InUserTagsTableName` VARCHAR(64), IN `@ItemID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT TagName FROM `', REPLACE(`@InUserTagsTableName`, '`', ''), '` WHERE ItemID = ? ORDER BY TagName')
        USING `@ItemID`;
END $$

DELIMITER ;
