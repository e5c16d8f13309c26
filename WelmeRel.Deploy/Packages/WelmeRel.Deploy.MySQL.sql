-- Schema of the deploy-package system (WelmeRel.Deploy), MySQL/MariaDB dialect, written from the code's SQL
-- (DeployPackageReaderDAO.cs, DAO/*.cs; 061's SlimDeployPackageReaderDAOSQL reads deploy_package too). Same
-- conventions as Privitix.MySQL.sql: the id of a table the DAOs insert into is its first column and
-- AUTO_INCREMENT (DAOBase.OnRowInserted writes LAST_INSERT_ID() into column 0), GetBool/SetBool columns are
-- TINYINT. No DAO is a BOItem, so the tables have no bo_type. DeployPackageWriterDAO deletes only a package row
-- or its file rows and then removes the destinations left without a link: the rows that hang on a package and
-- its files go with them (ON DELETE CASCADE).

-- A registered deploy package (its DeployPackage.xml). install_status is WelmeRel.Deploy.InstallStatus
-- (0 Uninstalled, 1 Installed, 2 Upgrading, 3 Installing, 4 Uninstalling); deleted is set when its folder
-- is gone. install_notes_text is written; install_notes is read when install_notes_text is empty.
CREATE TABLE `deploy_package` (
  `deploy_package_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `namespace` VARCHAR(255) NULL,
  `category` VARCHAR(255) NULL,
  `description` VARCHAR(255) NULL,
  `install_notes` TEXT NULL,
  `install_notes_text` TEXT NULL,
  `config_file_path` VARCHAR(1024) NULL,
  `package_version` VARCHAR(64) NULL,
  `server_version` VARCHAR(64) NULL,
  `repository_url` VARCHAR(1024) NULL,
  `install_status` INT NULL,
  `deleted` TINYINT NOT NULL DEFAULT 0,
  `created` DATETIME NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`deploy_package_id`),
  KEY `ix_deploy_package_name` (`name`, `namespace`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A file of a package: its path in the package folder, and whether it has been copied to its destination.
CREATE TABLE `deploy_package_file` (
  `deploy_package_file_id` INT NOT NULL AUTO_INCREMENT,
  `deploy_package_id` INT NULL,
  `source_file_path` VARCHAR(1024) NULL,
  `copied` TINYINT NOT NULL DEFAULT 0,
  `created` DATETIME NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`deploy_package_file_id`),
  KEY `ix_deploy_package_file_package` (`deploy_package_id`),
  CONSTRAINT `fk_deploy_package_file_package` FOREIGN KEY (`deploy_package_id`)
    REFERENCES `deploy_package` (`deploy_package_id`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A destination file, shared by the packages that deliver it (one row per root folder and relative path);
-- ref_count counts the packages whose copy of it is installed.
CREATE TABLE `deploy_package_file_destination` (
  `deploy_package_file_destination_id` INT NOT NULL AUTO_INCREMENT,
  `destination_root_directory_path` VARCHAR(1024) NULL,
  `destination_root_relative_file_path` VARCHAR(1024) NULL,
  `existed_initially` TINYINT NOT NULL DEFAULT 0,
  `ref_count` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`deploy_package_file_destination_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Link of a package file to its destination. Its own id comes first, so LAST_INSERT_ID() after an insert is
-- this row's and not the destination's.
CREATE TABLE `deploy_package_file_deploy_package_file_destination` (
  `deploy_package_file_deploy_package_file_destination_id` INT NOT NULL AUTO_INCREMENT,
  `deploy_package_file_id` INT NOT NULL,
  `deploy_package_file_destination_id` INT NOT NULL,
  PRIMARY KEY (`deploy_package_file_deploy_package_file_destination_id`),
  KEY `ix_dpf_dpfd_file` (`deploy_package_file_id`),
  KEY `ix_dpf_dpfd_destination` (`deploy_package_file_destination_id`),
  CONSTRAINT `fk_dpf_dpfd_file` FOREIGN KEY (`deploy_package_file_id`)
    REFERENCES `deploy_package_file` (`deploy_package_file_id`) ON DELETE CASCADE,
  CONSTRAINT `fk_dpf_dpfd_destination` FOREIGN KEY (`deploy_package_file_destination_id`)
    REFERENCES `deploy_package_file_destination` (`deploy_package_file_destination_id`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A package another package needs (by name and namespace, with an optional version range); only_if_exists
-- makes it apply only when that package is installed.
CREATE TABLE `deploy_package_dependency` (
  `deploy_package_dependency_id` INT NOT NULL AUTO_INCREMENT,
  `owner_deploy_package_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `namespace` VARCHAR(255) NULL,
  `min_package_version` VARCHAR(64) NULL,
  `max_package_version` VARCHAR(64) NULL,
  `only_if_exists` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`deploy_package_dependency_id`),
  KEY `ix_deploy_package_dependency_owner` (`owner_deploy_package_id`),
  CONSTRAINT `fk_deploy_package_dependency_owner` FOREIGN KEY (`owner_deploy_package_id`)
    REFERENCES `deploy_package` (`deploy_package_id`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The repositories deploy packages are downloaded from.
CREATE TABLE `deploy_repository_url` (
  `deploy_repository_url_id` INT NOT NULL AUTO_INCREMENT,
  `repository_url` VARCHAR(1024) NULL,
  PRIMARY KEY (`deploy_repository_url_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
