-- Schema of the points of interest (WelmeRel.PointsOfInterest), MySQL/MariaDB dialect, written from the
-- code's SQL (DAO/*.cs). The places themselves are rows of 020's location table (point_of_interest not
-- null) in a category of 020's location_category; this module adds the category columns the POI code reads
-- and writes (DAO/LocationCategoryWriterDAO.cs, LocationCategoryReaderDAO.cs) and the table of the
-- "enter/leave a point of interest" event expression.

-- Display (zoom range, icons), reverse geocoding (tolerance, address options) and application of a category.
ALTER TABLE `location_category`
  ADD COLUMN `application_id` INT NULL,
  ADD COLUMN `min_zoom` INT NULL,
  ADD COLUMN `max_zoom` INT NULL,
  ADD COLUMN `icon_src` VARCHAR(1024) NULL,
  ADD COLUMN `icon_src_active` VARCHAR(1024) NULL,
  ADD COLUMN `gc_tolerance` INT NULL,
  ADD COLUMN `gc_address_options` INT NULL;

-- PointOfInterestEventExpressionDAO's table beside 061's gate_event_expression (same id): the action
-- (PointOfInterestAction), the tolerance in meters and the category ids, joined with ';'.
CREATE TABLE `location_event_expression` (
  `gate_event_expression_id` INT NOT NULL,
  `action` INT NULL,
  `tolerance` INT NULL,
  `categories` VARCHAR(1024) NULL,
  PRIMARY KEY (`gate_event_expression_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
