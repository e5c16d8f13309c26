-- Schema of the data cleanup (WelmeRel.Cleanup), MySQL/MariaDB dialect, written from the code's SQL
-- (Providers/DAO/CleanupProviderDAO.cs; the providers delete from tables of 020 and 061). Same conventions as
-- Privitix.MySQL.sql: the id of a DAO base table is its first column. The DAO overrides BOType, so the table
-- has no bo_type.

-- The keep period of one cleanup provider (type_id of loadable_type) in one application (0: site level).
-- period is the text of WelmeRel.Cleanup.Providers.PeriodHelper.
CREATE TABLE `cleanup_provider` (
  `cleanup_provider_id` INT NOT NULL AUTO_INCREMENT,
  `type_id` INT NULL,
  `application_id` INT NULL,
  `period` VARCHAR(64) NULL,
  PRIMARY KEY (`cleanup_provider_id`),
  KEY `ix_cleanup_provider_type` (`type_id`, `application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
