-- Schema of the notes (WelmeRel.Notes.Directory), MySQL/MariaDB dialect, written from the code's SQL
-- (src/WelmeRel/Notes/Entities.cs and DAO/*.cs). Same conventions as Privitix.MySQL.sql: the id of a DAO base
-- table is its first column, GetBool columns are TINYINT, SetUtcDateTime columns are DATETIME, and link
-- tables keep their key columns in the order the code passes to DataTable.Rows.Find. The DAOs override
-- BOType, so the tables have no bo_type. Readers join users (users.user_id = note.object_id).

-- A note on an object (note_type "User": the object is a user); deleted is a soft delete.
CREATE TABLE `note` (
  `note_id` INT NOT NULL AUTO_INCREMENT,
  `object_id` INT NULL,
  `application_id` INT NULL,
  `note_type` VARCHAR(255) NULL,
  `note_subject` TEXT NULL,
  `min_date_time` DATETIME NULL,
  `max_date_time` DATETIME NULL,
  `dirty_timestamp` DATETIME NULL,
  `deleted` TINYINT NULL,
  PRIMARY KEY (`note_id`),
  KEY `ix_note_object` (`object_id`, `application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Per-user state of a note.
CREATE TABLE `note_user` (
  `note_id` INT NOT NULL,
  `user_id` INT NOT NULL,
  `note_read` TINYINT NULL,
  `note_open` TINYINT NULL,
  `note_owner` TINYINT NULL,
  `pinned` TINYINT NULL,
  PRIMARY KEY (`note_id`, `user_id`),
  KEY `ix_note_user_user` (`user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The texts of a note; the writer only inserts, and its key is the first column.
CREATE TABLE `note_text` (
  `note_text_id` INT NOT NULL AUTO_INCREMENT,
  `note_id` INT NULL,
  `user_id` INT NULL,
  `note_timestamp` DATETIME NULL,
  `note_text` TEXT NULL,
  PRIMARY KEY (`note_text_id`),
  KEY `ix_note_text_note` (`note_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `note_category` (
  `note_category_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `note_category_name` VARCHAR(255) NULL,
  `note_category_description` TEXT NULL,
  PRIMARY KEY (`note_category_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `note_category_note` (
  `note_category_id` INT NOT NULL,
  `note_id` INT NOT NULL,
  PRIMARY KEY (`note_category_id`, `note_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
