-- Schema of the web service scripts (WelmeRel.WebServiceScript), MySQL/MariaDB dialect, written from the
-- code's SQL (DAO/WebServiceScriptReader.cs). Same conventions as Privitix.MySQL.sql: the id of a DAO base table is
-- its first column, GetBool columns are TINYINT. WebServiceScriptWriterDAOSQL overrides BOType, so the table has no
-- bo_type. A script belongs to a script app (WelmeRel.Online's script_app).

-- A user-written JavaScript endpoint served at /webservicescript/{application id}/{name}.
CREATE TABLE `web_service_script` (
  `web_service_script_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `application_id` INT NULL,
  `script` MEDIUMTEXT NULL,
  `enabled` TINYINT NULL,
  `script_app_id` INT NULL,
  PRIMARY KEY (`web_service_script_id`),
  KEY `ix_web_service_script_application` (`application_id`, `script_app_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
