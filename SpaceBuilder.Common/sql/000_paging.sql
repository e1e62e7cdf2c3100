-- The two paging procedures that the Sql*DataProviders call with SQL clauses of their own.
-- They build the query from the clauses (T-SQL forms such as `with (nolock)` are rewritten by the
-- SQL Server stand-in before they get here) and run it with EXECUTE IMMEDIATE.
-- @PageIndex is zero-based; at most @MaxRecords rows (when > 0) count, and only those are paged.
-- @TotalRecords is that capped count when @ReturnRecordCount is set, else 0.

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Common_GetPagingRecords $$
-- A page of @SelectFields from @FromClause under @WhereClause, ordered by @SortField.
-- Callers reverse the page when @ReverseOrder is set (a procedure that reads a late page from the far
-- end returns it backwards); this one reads every page in the asked order, so it is always 0.
CREATE PROCEDURE spb_Common_GetPagingRecords(
    IN `@PageIndex` INT, IN `@PageSize` INT, IN `@FromClause` VARCHAR(1024), IN `@SelectFields` VARCHAR(512),
    IN `@WhereClause` VARCHAR(4000), IN `@SortField` VARCHAR(256), IN `@SortFieldIsDesc` BOOLEAN,
    IN `@ReturnRecordCount` BOOLEAN, IN `@MaxRecords` INT, OUT `@TotalRecords` INT, OUT `@ReverseOrder` BOOLEAN)
BEGIN
    CALL spb_Common_Page(`@PageIndex`, `@PageSize`, `@FromClause`, `@SelectFields`, `@WhereClause`,
        CONCAT(`@SortField`, IF(`@SortFieldIsDesc`, ' DESC', ' ASC')), `@ReturnRecordCount`, `@MaxRecords`, `@TotalRecords`);
    SET `@ReverseOrder` = 0;
END $$

DROP PROCEDURE IF EXISTS spb_common_GetPagingRecordsWithNotIn $$
-- A page of @SelectFields ordered by @OrderByClause; @UniqueField breaks ties so that pages
-- neither overlap nor skip rows.
CREATE PROCEDURE spb_common_GetPagingRecordsWithNotIn(
    IN `@PageIndex` INT, IN `@PageSize` INT, IN `@FromClause` VARCHAR(1024), IN `@SelectFields` VARCHAR(512),
    IN `@WhereClause` VARCHAR(4000), IN `@OrderByClause` VARCHAR(256), IN `@UniqueField` VARCHAR(512),
    IN `@ReturnRecordCount` BOOLEAN, IN `@MaxRecords` INT, OUT `@TotalRecords` INT)
BEGIN
    CALL spb_Common_Page(`@PageIndex`, `@PageSize`, `@FromClause`, `@SelectFields`, `@WhereClause`,
        CONCAT_WS(', ', NULLIF(TRIM(`@OrderByClause`), ''), `@UniqueField`), `@ReturnRecordCount`, `@MaxRecords`, `@TotalRecords`);
END $$

DROP PROCEDURE IF EXISTS spb_Common_Page $$
-- What both share: the count and the page, given the whole ORDER BY list.
CREATE PROCEDURE spb_Common_Page(
    IN pageIndex INT, IN pageSize INT, IN fromClause VARCHAR(1024), IN selectFields VARCHAR(512),
    IN whereClause VARCHAR(4000), IN orderBy VARCHAR(1024), IN returnCount BOOLEAN, IN maxRecords INT, OUT total INT)
BEGIN
    DECLARE filter VARCHAR(4010) DEFAULT IF(TRIM(IFNULL(whereClause, '')) = '', '', CONCAT(' WHERE ', whereClause));
    DECLARE first BIGINT DEFAULT GREATEST(IFNULL(pageIndex, 0), 0) * GREATEST(IFNULL(pageSize, 0), 0);
    DECLARE size BIGINT DEFAULT GREATEST(IFNULL(pageSize, 0), 0);
    IF maxRecords > 0 THEN
        SET size = LEAST(size, GREATEST(maxRecords - first, 0));
    END IF;
    SET total = 0;
    IF returnCount THEN
        EXECUTE IMMEDIATE CONCAT('SELECT COUNT(*) INTO @spb_paging_total FROM (SELECT 1 FROM ', fromClause, filter,
            IF(maxRecords > 0, CONCAT(' LIMIT ', maxRecords), ''), ') spb_counted');
        SET total = @spb_paging_total;
    END IF;
    EXECUTE IMMEDIATE CONCAT('SELECT ', IFNULL(NULLIF(TRIM(selectFields), ''), '*'), ' FROM ', fromClause, filter,
        IFNULL(CONCAT(' ORDER BY ', orderBy), ''), ' LIMIT ', first, ', ', size);
END $$

DELIMITER ;
