-- Schema of the custom fields (WelmeRel.CustomFields), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/*DAO.cs, CustomFieldsActivator.cs). Same conventions as Privitix.MySQL.sql: the id of a DAO base table
-- is its first column, GetBool columns are TINYINT. The DAOs override BOType, so the tables have no bo_type.

-- A designer holds the fields of one application and namespace ("user", "poi" ...).
CREATE TABLE `custom_field_designer` (
  `designer_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `namespace` VARCHAR(255) NULL,
  PRIMARY KEY (`designer_id`),
  KEY `ix_custom_field_designer_application` (`application_id`, `namespace`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A field of a designer: label, type ("List", ...) and default value (for a List its items).
CREATE TABLE `custom_field_designer_item` (
  `designer_item_id` INT NOT NULL AUTO_INCREMENT,
  `designer_id` INT NULL,
  `field_label` VARCHAR(255) NULL,
  `type` VARCHAR(255) NULL,
  `default_value` TEXT NULL,
  PRIMARY KEY (`designer_item_id`),
  KEY `ix_custom_field_designer_item_designer` (`designer_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A template picks fields of a designer (template_id 0 in custom_field_template_item: the items for all objects).
CREATE TABLE `custom_field_template` (
  `template_id` INT NOT NULL AUTO_INCREMENT,
  `designer_id` INT NULL,
  PRIMARY KEY (`template_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `custom_field_template_item` (
  `template_item_id` INT NOT NULL AUTO_INCREMENT,
  `template_id` INT NULL,
  `designer_item_id` INT NULL,
  `default_value` TEXT NULL,
  `visible` TINYINT NULL,
  `required` TINYINT NULL,
  PRIMARY KEY (`template_item_id`),
  KEY `ix_custom_field_template_item_template` (`template_id`),
  KEY `ix_custom_field_template_item_designer_item` (`designer_item_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The value of a template item for one object (a user, a point of interest ...).
CREATE TABLE `custom_field_value` (
  `custom_field_value_id` INT NOT NULL AUTO_INCREMENT,
  `template_item_id` INT NULL,
  `object_id` INT NULL,
  `namespace` VARCHAR(255) NULL,
  `value` TEXT NULL,
  PRIMARY KEY (`custom_field_value_id`),
  KEY `ix_custom_field_value_object` (`object_id`, `namespace`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
