-- Schema of the icon library (WelmeRel.IconLibrary), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/*.cs, IconLibraryActivator.cs) and the columns 061 reads (GateUserReaderDAOSQL joins iconlib_icon for the
-- user's marker icon). Same conventions as Privitix.MySQL.sql: the id of a DAO base table is its first column,
-- GetBool columns are TINYINT. The DAOs override BOType, so the tables have no bo_type.

-- An icon category of an application (application_id 0: shared by all).
CREATE TABLE `iconlib_category` (
  `iconlib_category_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `category_name` VARCHAR(255) NULL,
  `category_description` TEXT NULL,
  PRIMARY KEY (`iconlib_category_id`),
  KEY `ix_iconlib_category_application` (`application_id`, `category_name`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- An icon: the image file itself, its anchor offset and whether the map may rotate it with the heading.
CREATE TABLE `iconlib_icon` (
  `iconlib_icon_id` INT NOT NULL AUTO_INCREMENT,
  `iconlib_category_id` INT NULL,
  `icon_offset_x` INT NULL,
  `icon_offset_y` INT NULL,
  `icon_name` VARCHAR(255) NULL,
  `icon_guid` VARCHAR(64) NULL,
  `file` LONGBLOB NULL,
  `file_type` VARCHAR(64) NULL,
  `rotatable` TINYINT NULL,
  PRIMARY KEY (`iconlib_icon_id`),
  KEY `ix_iconlib_icon_category` (`iconlib_category_id`),
  KEY `ix_iconlib_icon_guid` (`icon_guid`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
