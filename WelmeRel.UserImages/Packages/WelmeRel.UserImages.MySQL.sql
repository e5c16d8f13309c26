-- Schema of the user images, MySQL/MariaDB dialect, written from the code's SQL
-- (DataAccess/UserImages.cs, column names in UserImageSettings.Database). Same conventions as Privitix.MySQL.sql:
-- the id of a DAO base table is its first column, GetBool columns are TINYINT. The writer is a BOBase (not a
-- BOItem), so the table has no bo_type.

-- A user's pictures: the full size JPEG (at most 2048x2048) and its thumbnail (at most 384x384).
CREATE TABLE `user_images` (
  `id` INT NOT NULL AUTO_INCREMENT,
  `user_id` INT NULL,
  `fullsize_image` MEDIUMBLOB NULL,
  `thumbnail_image` MEDIUMBLOB NULL,
  `width` INT NULL,
  `height` INT NULL,
  `is_primary_image` TINYINT NULL,
  `created` DATETIME NULL,
  PRIMARY KEY (`id`),
  KEY `ix_user_images_user` (`user_id`, `created`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
