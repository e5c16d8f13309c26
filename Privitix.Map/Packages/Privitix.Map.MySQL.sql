-- Schema of the map catalogue (Privitix.Map), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/MapDataDAO.cs, MapLibDAO.cs, MapSearchDAOSQL.cs, MapDataSearchDAO.cs, MapLibReaderDAO.cs). Same
-- conventions as Privitix.MySQL.sql: the id of a table the DAOs insert into is its first column
-- (DAOBase.OnRowInserted writes LAST_INSERT_ID() into column 0).

-- The geodetic datum of a map (MapDataDAOSQL's base table; map_data.datum_id points at it).
CREATE TABLE `datum` (
  `datum_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `semi_major_axis` DOUBLE NULL,
  `e2` DOUBLE NULL,
  `delta_x` DOUBLE NULL,
  `delta_y` DOUBLE NULL,
  `delta_z` DOUBLE NULL,
  `rot_x` DOUBLE NULL,
  `rot_y` DOUBLE NULL,
  `rot_z` DOUBLE NULL,
  `scale` DOUBLE NULL,
  PRIMARY KEY (`datum_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The grid (projection) of a map; map_data.grid_id 0 or below means none.
CREATE TABLE `grid` (
  `grid_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `algorithm` INT NULL,
  `false_easting` DOUBLE NULL,
  `false_northing` DOUBLE NULL,
  `origo_longitude` DOUBLE NULL,
  `origo_latitude` DOUBLE NULL,
  `latitude_sp1` DOUBLE NULL,
  `latitude_sp2` DOUBLE NULL,
  `scale` DOUBLE NULL,
  PRIMARY KEY (`grid_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A raster map read from a MapData.xml file: its bitmap tiling, projection and geographic bounds.
CREATE TABLE `map_data` (
  `map_data_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `xml_file_path` VARCHAR(1024) NULL,
  `virtual_path` VARCHAR(1024) NULL,
  `datum_id` INT NULL,
  `grid_id` INT NULL,
  `proj_type` VARCHAR(255) NULL,
  `proj_origo_e` DOUBLE NULL,
  `proj_origo_n` DOUBLE NULL,
  `proj_origo_x` DOUBLE NULL,
  `proj_origo_y` DOUBLE NULL,
  `proj_dedx` DOUBLE NULL,
  `proj_dedy` DOUBLE NULL,
  `proj_dndx` DOUBLE NULL,
  `proj_dndy` DOUBLE NULL,
  `proj_dvde` DOUBLE NULL,
  `proj_drdn` DOUBLE NULL,
  `geo_min_e` DOUBLE NULL,
  `geo_min_n` DOUBLE NULL,
  `geo_max_e` DOUBLE NULL,
  `geo_max_n` DOUBLE NULL,
  `bm_tile_width` INT NULL,
  `bm_tile_height` INT NULL,
  `bm_total_width` INT NULL,
  `bm_total_height` INT NULL,
  PRIMARY KEY (`map_data_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A map library: a named set of maps by zoom level.
CREATE TABLE `map_lib` (
  `map_lib_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  PRIMARY KEY (`map_lib_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The maps of a library. MapLibDAOSQL.AddMapData adds rows by position: map_lib_id, map_data_id, zoom.
CREATE TABLE `map_lib_map_data` (
  `map_lib_id` INT NOT NULL,
  `map_data_id` INT NOT NULL,
  `zoom` INT NOT NULL,
  PRIMARY KEY (`map_lib_id`, `map_data_id`, `zoom`),
  KEY `ix_map_lib_map_data_data` (`map_data_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The groups (of an application) a map library is available to (MapSearchDAOSQL.LoadByApplication).
CREATE TABLE `maps_groups` (
  `map_lib_id` INT NOT NULL,
  `group_id` INT NOT NULL,
  PRIMARY KEY (`map_lib_id`, `group_id`),
  KEY `ix_maps_groups_group` (`group_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
