-- Schema of the import references (WelmeRel.Import), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/ImportRefReaderDAO.cs, DAO/ImportRefWriterDAO.cs). Same conventions as Privitix.MySQL.sql: the table the
-- DAO inserts into has an AUTO_INCREMENT id as its first column (DAOBase.OnRowInserted writes LAST_INSERT_ID()
-- into column 0).

-- The custom (imported) id of an object: ref_id is the object's id, ref_bo_type its type; application_guid
-- is set when the mapping belongs to one application.
CREATE TABLE `import_ref` (
  `import_ref_id` INT NOT NULL AUTO_INCREMENT,
  `ref_id` BIGINT NOT NULL,
  `ref_bo_type` VARCHAR(255) NOT NULL,
  `custom_id` VARCHAR(255) NULL,
  `application_guid` VARCHAR(64) NULL,
  PRIMARY KEY (`import_ref_id`),
  KEY `ix_import_ref_ref` (`ref_bo_type`, `ref_id`),
  KEY `ix_import_ref_custom` (`ref_bo_type`, `custom_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
