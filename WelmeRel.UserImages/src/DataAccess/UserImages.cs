/*
 * Data access layer for the user_images table. A factory singleton picks the MySQL or MSSQL
 * implementations, a reader DAO runs SELECT queries and maps the rows into UserImageBag objects,
 * and a writer DAO maps one row's columns and runs deletes. Each reader method first uses the
 * nested column builder to choose columns and stores the generated SQL in _sqlQuery, then
 * enumerates ExecuteQueryReader, which gets that text back through GetSqlCommand, so the query
 * must be set before execution. The MySQL and MSSQL subclasses add nothing, so both database types
 * receive identical SQL. UserImageSettings holds the table name, column names and image encoding
 * limits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using Privitix.DAO;
using WelmeRel.UserImages;
using WelmeRel.UserImages.Bags;

namespace WelmeRel.UserImages.DataAccess
{
    /// <summary>
    /// Deals with CRUD for the user images stored in the DB.
    /// </summary>
    #region base classes

    public abstract class UserImageDAOFactory : DAOFactory
    {
        #region singleton

        /// <summary>
        /// Created lazily on the first request that finds a recognized database type.
        /// </summary>
        private static UserImageDAOFactory m_DaoFactory = null;

        public static UserImageDAOFactory GetDAOFactory()
        {
            // Double-checked: the unlocked test keeps the common path free of locking, and the
            // second test inside the lock stops two threads that both saw null from each creating
            // a factory.
            if (m_DaoFactory == null)
            {
                using (Privitix.Threading.TimedLock.Lock(typeof(UserImageDAOFactory)))
                {
                    if (m_DaoFactory == null)
                    {
                        // Only the exact strings MySQL and MSSQL are recognized; any other value
                        // leaves m_DaoFactory null, null is returned, and the next call tries
                        // again.
                        string databaseType = DAOFactory.DatabaseType;
                        if (databaseType == "MySQL")
                        {
                            m_DaoFactory = new UserImageMySqlDAOFactory();
                        }
                        else if (databaseType == "MSSQL")
                        {
                            m_DaoFactory = new UserImageMSSQLDAOFactory();
                        }
                    }

                    // Returning inside the using block still disposes the lock.
                    return m_DaoFactory;
                }
            }
            else
            {
                return m_DaoFactory;
            }
        }

        #endregion

        // Protected to enforce singletons.
        protected UserImageDAOFactory() { }

        /// <summary>
        /// Both concrete factories return a new DAO instance on every call, so the factory keeps no
        /// DAO state.
        /// </summary>
        public abstract UserImageDataWriterDAO GetUserImageDataWriterDAO();
        public abstract UserImageDataReaderDAO GetUserImageDataReaderDAO();
    }

    public class UserImageMySqlDAOFactory : UserImageDAOFactory
    {
        public override UserImageDataReaderDAO GetUserImageDataReaderDAO()
        {
            return new UserImageReaderDAOMySQL();
        }

        public override UserImageDataWriterDAO GetUserImageDataWriterDAO()
        {
            return new UserImageDataWriterDAOMySql();
        }
    }

    public class UserImageMSSQLDAOFactory : UserImageDAOFactory
    {
        public override UserImageDataReaderDAO GetUserImageDataReaderDAO()
        {
            return new UserImageReaderDAOMSSQL();
        }

        public override UserImageDataWriterDAO GetUserImageDataWriterDAO()
        {
            return new UserImageDataWriterDAOMSSQL();
        }
    }
    #endregion

    #region Reader

    public abstract class UserImageDataReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Set by each query method immediately before its rows are read.
        /// </summary>
        protected string _sqlQuery { get; set; }

        /// <summary>
        /// The base reader takes its SQL from here, so it runs whatever query the most recent
        /// method built.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return this._sqlQuery;
        }

        /// <summary>
        /// Returns the image only if it also belongs to userId, or null when no row matches both
        /// ids.
        /// </summary>
        public UserImageBag GetByID(int userId, int userImageId, bool loadFullSizeImage = false)
        {
            List<UserImageBag> images = new List<UserImageBag>();

            #region SQL

            UserImageSelectedColumns.UserImageSelectedColumnBuilder imageBuilder
                = new UserImageSelectedColumns.UserImageSelectedColumnBuilder()
                                              .SelectId()
                                              .SelectUserId()
                                              .SelectThumbnail()
                                              .SelectWidth()
                                              .SelectHeight()
                                              .SelectIsPrimaryImage();

            // The full-size blob is fetched only on request; otherwise FullSizeImageSrc stays null
            // in the result.
            if (loadFullSizeImage)
                imageBuilder.SelectImage();

            var selectedColumns = imageBuilder.GetSelectedColumns();

            // Example: userImageId 5 and userId 42 without the full image give SELECT id, user_id,
            // thumbnail_image, width, height, is_primary_image FROM user_images WHERE id = 5 AND
            // user_id = 42.
            this._sqlQuery =
                string.Format("SELECT {0}", selectedColumns.ConcatenatedColumnNames) +
                string.Format(" FROM {0}", UserImageSettings.Database.TableName) +
                string.Format(" WHERE {0} = {1}", UserImageSettings.Database.ColumnNames.Id, userImageId) +
                string.Format(" AND {0} = {1}", UserImageSettings.Database.ColumnNames.UserId, userId);

            #endregion SQL

            // Building the list forces the lazy iterator to run the query now.
            images = new List<UserImageBag>(ExecuteQueryReader(selectedColumns));

            if (images.Any())
                return images[0];

            return null;
        }

        /// <summary>
        /// Returns every image of the user, newest first by the created column, which is sorted on
        /// but not selected; a user with no images gives an empty list.
        /// </summary>
        public List<UserImageBag> GetByUserId(int userId, bool loadFullSizeImages = false)
        {
            List<UserImageBag> images = new List<UserImageBag>();

            #region SQL

            // Passing the flag straight to SelectImage either selects or leaves out the full-size
            // column, the same effect as the conditional call in GetByID.
            UserImageSelectedColumns.UserImageSelectedColumnBuilder imageBuilder
                = new UserImageSelectedColumns.UserImageSelectedColumnBuilder()
                                              .SelectId()
                                              .SelectUserId()
                                              .SelectThumbnail()
                                              .SelectWidth()
                                              .SelectHeight()
                                              .SelectIsPrimaryImage()
                                              .SelectImage(loadFullSizeImages);

            var selectedColumns = imageBuilder.GetSelectedColumns();

            this._sqlQuery =
                string.Format("SELECT {0}", selectedColumns.ConcatenatedColumnNames) +
                string.Format(" FROM {0}", UserImageSettings.Database.TableName) +
                string.Format(" WHERE {0} = {1}", UserImageSettings.Database.ColumnNames.UserId, userId) +
                string.Format(" ORDER BY {0} DESC", UserImageSettings.Database.ColumnNames.CreatedAt);

            #endregion SQL

            images = new List<UserImageBag>(ExecuteQueryReader(selectedColumns));

            return images;
        }

        /// <summary>
        /// Several rows may carry the primary flag, and the descending sort on created makes the
        /// newest one win; returns null when the user has no primary image.
        /// </summary>
        public UserImageBag LoadPrimaryUserImage(int userId, bool loadFullSizeImage)
        {
            UserImageBag primaryImage = null;

            #region SQL

            UserImageSelectedColumns.UserImageSelectedColumnBuilder imageBuilder
                = new UserImageSelectedColumns.UserImageSelectedColumnBuilder()
                                              .SelectId()
                                              .SelectUserId()
                                              .SelectThumbnail()
                                              .SelectWidth()
                                              .SelectHeight()
                                              .SelectIsPrimaryImage()
                                              .SelectImage(loadFullSizeImage);

            var selectedColumns = imageBuilder.GetSelectedColumns();

            // The flag is compared with the literal 1, so the column has to store true as 1.
            this._sqlQuery =
                string.Format("SELECT {0}", selectedColumns.ConcatenatedColumnNames) +
                string.Format(" FROM {0}", UserImageSettings.Database.TableName) +
                string.Format(" WHERE {0} = {1}", UserImageSettings.Database.ColumnNames.UserId, userId) +
                string.Format(" AND {0} = 1", UserImageSettings.Database.ColumnNames.IsPrimaryImage) +
                string.Format(" ORDER BY {0} DESC", UserImageSettings.Database.ColumnNames.CreatedAt);

            #endregion SQL

            var images = new List<UserImageBag>(ExecuteQueryReader(selectedColumns));

            if (images.Any())
                primaryImage = images[0];

            return primaryImage;
        }

        /// <summary>
        /// Lazy iterator: the query runs only when the result is enumerated. Each row from Execute
        /// becomes one bag holding just the selected columns, and unselected properties keep their
        /// default values.
        /// </summary>
        protected IEnumerable<UserImageBag> ExecuteQueryReader(UserImageSelectedColumns selectedColumns)
        {
            // Full-size images and thumbnails both get a JPEG data URI prefix, matching
            // UserImageSettings.ImageEncoding.Format, which UserImageEncoder uses when saving.
            string base64Header = "data:image/jpeg;base64,";

            foreach (IDataReader reader in this.Execute())
            {
                UserImageBag userImage = new UserImageBag();

                // Each column is read only when selected, so the reads mirror the SELECT list
                // built from the same object.
                if (selectedColumns.Id_IsSelected)
                    userImage.Id = this.GetInteger(UserImageSettings.Database.ColumnNames.Id);

                if (selectedColumns.UserId_IsSelected)
                    userImage.UserId = this.GetInteger(UserImageSettings.Database.ColumnNames.UserId);

                if (selectedColumns.IsPrimaryImage_IsSelected)
                    userImage.IsPrimaryImage = this.GetBool(UserImageSettings.Database.ColumnNames.IsPrimaryImage);

                if (selectedColumns.Image_IsSelected)
                    userImage.FullSizeImageSrc = base64Header + Convert.ToBase64String(
                        this.GetBlob(UserImageSettings.Database.ColumnNames.Image));

                if (selectedColumns.Thumbnail_IsSelected)
                    userImage.ThumbnailSrc = base64Header + Convert.ToBase64String(
                        this.GetBlob(UserImageSettings.Database.ColumnNames.Thumbnail));

                if (selectedColumns.Width_IsSelected)
                    userImage.Width = this.GetInteger(UserImageSettings.Database.ColumnNames.Width);

                if (selectedColumns.Height_IsSelected)
                    userImage.Height = this.GetInteger(UserImageSettings.Database.ColumnNames.Height);

                yield return userImage;
            }
        }

        #region table column names
        /// <summary>
        /// Records which columns a query selects so the SQL text and the row mapping in
        /// ExecuteQueryReader stay consistent. The constructor and setters are protected, so
        /// instances come from the nested builder, which as a nested class may call them.
        /// </summary>
        protected class UserImageSelectedColumns
        {
            protected UserImageSelectedColumns() { }

            public bool Id_IsSelected { get; protected set; }
            public bool UserId_IsSelected { get; protected set; }
            public bool Image_IsSelected { get; protected set; }
            public bool Thumbnail_IsSelected { get; protected set; }
            public bool Width_IsSelected { get; protected set; }
            public bool Height_IsSelected { get; protected set; }
            public bool IsPrimaryImage_IsSelected { get; protected set; }
            public bool CreatedAt_IsSelected { get; protected set; }

            /// <summary>
            /// Example: with only Id and Width selected this yields id, width.
            /// </summary>
            public string ConcatenatedColumnNames
            {
                get
                {
                    return string.Join(", ", this.ColumnNames.ToArray());
                }
            }

            /// <summary>
            /// Rebuilt on each access, always in this fixed order, no matter in which order the
            /// builder methods were called.
            /// </summary>
            public List<string> ColumnNames
            {
                get
                {
                    var columnNames = new List<string>();

                    if (this.Id_IsSelected)
                        columnNames.Add(UserImageSettings.Database.ColumnNames.Id);
                    if (this.UserId_IsSelected)
                        columnNames.Add(UserImageSettings.Database.ColumnNames.UserId);
                    if (this.Image_IsSelected)
                        columnNames.Add(UserImageSettings.Database.ColumnNames.Image);
                    if (this.Thumbnail_IsSelected)
                        columnNames.Add(UserImageSettings.Database.ColumnNames.Thumbnail);
                    if (this.Width_IsSelected)
                        columnNames.Add(UserImageSettings.Database.ColumnNames.Width);
                    if (this.Height_IsSelected)
                        columnNames.Add(UserImageSettings.Database.ColumnNames.Height);
                    if (this.IsPrimaryImage_IsSelected)
                        columnNames.Add(UserImageSettings.Database.ColumnNames.IsPrimaryImage);
                    if (this.CreatedAt_IsSelected)
                        columnNames.Add(UserImageSettings.Database.ColumnNames.CreatedAt);

                    return columnNames;
                }
            }

            /// <summary>
            /// Fluent builder: each Select call sets one flag on the instance it wraps and returns
            /// the builder for chaining, and passing false deselects the column.
            /// </summary>
            public class UserImageSelectedColumnBuilder
            {
                private UserImageSelectedColumns m_userImageSelectedColumns;

                public UserImageSelectedColumnBuilder()
                {
                    this.m_userImageSelectedColumns = new UserImageSelectedColumns();
                }

                public UserImageSelectedColumnBuilder SelectId(bool selectColumn = true)
                {
                    this.m_userImageSelectedColumns.Id_IsSelected = selectColumn;
                    return this;
                }

                public UserImageSelectedColumnBuilder SelectUserId(bool selectColumn = true)
                {
                    this.m_userImageSelectedColumns.UserId_IsSelected = selectColumn;
                    return this;
                }

                public UserImageSelectedColumnBuilder SelectImage(bool selectColumn = true)
                {
                    this.m_userImageSelectedColumns.Image_IsSelected = selectColumn;
                    return this;
                }

                public UserImageSelectedColumnBuilder SelectThumbnail(bool selectColumn = true)
                {
                    this.m_userImageSelectedColumns.Thumbnail_IsSelected = selectColumn;
                    return this;
                }

                public UserImageSelectedColumnBuilder SelectWidth(bool selectColumn = true)
                {
                    this.m_userImageSelectedColumns.Width_IsSelected = selectColumn;
                    return this;
                }

                public UserImageSelectedColumnBuilder SelectHeight(bool selectColumn = true)
                {
                    this.m_userImageSelectedColumns.Height_IsSelected = selectColumn;
                    return this;
                }

                public UserImageSelectedColumnBuilder SelectIsPrimaryImage(bool selectColumn = true)
                {
                    this.m_userImageSelectedColumns.IsPrimaryImage_IsSelected = selectColumn;
                    return this;
                }

                public UserImageSelectedColumnBuilder SelectCreatedAt(bool selectColumn = true)
                {
                    this.m_userImageSelectedColumns.CreatedAt_IsSelected = selectColumn;
                    return this;
                }

                /// <summary>
                /// Returns the wrapped instance itself, not a copy, so later Select calls on this
                /// builder still change it.
                /// </summary>
                public UserImageSelectedColumns GetSelectedColumns()
                {
                    return this.m_userImageSelectedColumns;
                }
            }
        }
        #endregion table column names
    }

    public class UserImageReaderDAOMySQL : UserImageDataReaderDAO { }
    public class UserImageReaderDAOMSSQL : UserImageDataReaderDAO { }
    #endregion Reader

    #region Writer

    /// <summary>
    /// Maps one user_images row: the properties get and set values by column name through the
    /// DAOItem base, which the constructor binds to the table.
    /// </summary>
    public abstract class UserImageDataWriterDAO : DAOItem
    {
        public UserImageDataWriterDAO()
            : base(UserImageSettings.Database.TableName){ }

        public override int ID
        {
            get
            {
                return base.ID;
            }
        }

        // These properties are to be read/written in the WelmeRel.UserImages.BO layer.
        #region Properties

        public int UserId
        {
            get { return this.GetInteger(UserImageSettings.Database.ColumnNames.UserId); }
            set { this.SetInteger(UserImageSettings.Database.ColumnNames.UserId, value); }
        }

        public byte[] Image
        {
            get { return this.GetBlob(UserImageSettings.Database.ColumnNames.Image); }
            set { this.SetBlob(UserImageSettings.Database.ColumnNames.Image, value); }
        }

        public byte[] Thumbnail
        {
            get { return this.GetBlob(UserImageSettings.Database.ColumnNames.Thumbnail); }
            set { this.SetBlob(UserImageSettings.Database.ColumnNames.Thumbnail, value); }
        }
        
        public int Width
        {
            get { return this.GetInteger(UserImageSettings.Database.ColumnNames.Width); }
            set { this.SetInteger(UserImageSettings.Database.ColumnNames.Width, value); }
        }

        public int Height
        {
            get { return this.GetInteger(UserImageSettings.Database.ColumnNames.Height); }
            set { this.SetInteger(UserImageSettings.Database.ColumnNames.Height, value); }
        }

        public bool IsPrimaryImage
        {
            get { return this.GetBool(UserImageSettings.Database.ColumnNames.IsPrimaryImage); }
            set { this.SetBool(UserImageSettings.Database.ColumnNames.IsPrimaryImage, value); }
        }


        public DateTime CreatedAt
        {
            // Stored and read through the UTC date helpers of the base class.
            get { return this.GetUtcDateTime(UserImageSettings.Database.ColumnNames.CreatedAt); }
            set { this.SetUtcDateTime(UserImageSettings.Database.ColumnNames.CreatedAt, value); }
        }

        #endregion Properties

        #region Miscellaneous utility methods

        /// <summary>
        /// Loads every column of the row with this id into the object, and throws NotFoundException
        /// when no row matched rather than leaving an empty item.
        /// </summary>
        public override void LoadByID(int id)
        {
            string query =
                string.Format("SELECT * FROM {0}", UserImageSettings.Database.TableName) +
                string.Format(" WHERE {0} = {1}", UserImageSettings.Database.ColumnNames.Id, id);

            this.Fill(query);

            if (this.IsBaseEmpty)
            {
                throw new NotFoundException("The user image entry was not found.");
            }
        }

        public void RemoveMany(int userId, IEnumerable<int> imageIds)
        {
            // The guard keeps an empty list from producing the invalid SQL fragment IN ().
            if (m_collectionIsNullOrEmpty(imageIds))
                return;

            var concatenatedImageIds = m_concatenateImageIdsForSql(imageIds);

            // Example: userId 42 with ids 3 and 7 gives DELETE FROM user_images WHERE id IN (3, 7)
            // AND user_id = 42; the user condition keeps ids owned by other users from being
            // removed.
            string query = string.Format("DELETE FROM {0}", UserImageSettings.Database.TableName) +
                           string.Format(" WHERE {0} IN ({1})", UserImageSettings.Database.ColumnNames.Id, concatenatedImageIds) +
                           string.Format(" AND {0} = {1}", UserImageSettings.Database.ColumnNames.UserId, userId);

            this.ExecuteNonQuery(query);
        }

        /// <summary>
        /// Removes every image associated with a user.
        /// </summary>
        public void RemoveAllForUser(int userId)
        {
            // User ids below 1 delete nothing.
            if (userId < 1)
                return;

            string query = string.Format("DELETE FROM {0}", UserImageSettings.Database.TableName) +
                           string.Format(" WHERE {0} = {1}", UserImageSettings.Database.ColumnNames.UserId, userId);

            this.ExecuteNonQuery(query);
        }

        #endregion Miscellaneous utility methods

        #region private methods

        /// <summary>
        /// Any() stops at the first element, and the sequence is enumerated again when joined, so
        /// it must yield the same ids both times.
        /// </summary>
        private static bool m_collectionIsNullOrEmpty(IEnumerable<int> collection)
        {
            return collection == null || !collection.Any();
        }

        private static string m_concatenateImageIdsForSql(IEnumerable<int> imageIds)
        {
            // Ids are ints, so each ToString gives only digits and an optional minus sign.
            return string.Join(", ", imageIds.Select(i => i.ToString()).ToArray());
        }

        #endregion private methods
    }

    /// <summary>
    /// The reader and writer build their SQL from these table and column names, and the encoder
    /// takes its image format from here.
    /// </summary>
    public class UserImageSettings
    {
        public class Database
        {
            public const string TableName = "user_images";

            public class ColumnNames
            {
                public const string Id              = "id";
                public const string UserId          = "user_id";
                public const string Image           = "fullsize_image";
                public const string Thumbnail       = "thumbnail_image";
                public const string Width           = "width";
                public const string Height          = "height";
                public const string IsPrimaryImage  = "is_primary_image";
                public const string CreatedAt       = "created";
            }
        }

        public class ImageEncoding
        {
            /// <summary>
            /// JPEG is used by UserImageEncoder when saving and by the data URI prefix the reader
            /// adds.
            /// </summary>
            public static readonly ImageFormat Format = ImageFormat.Jpeg;
            /// <summary>
            /// Pixel bounds for full-size images and thumbnails; passed to GenerateThumbnail, the
            /// full-size bounds would scale a 4096 by 1024 image to 2048 by 512.
            /// </summary>
            public const int FullSizeImageMaxWidth    = 2048;
            public const int FullSizeImageMaxHeight   = 2048;
            public const int ThumbnailImageMaxWidth   = 384;
            public const int ThumbnailImageMaxHeight  = 384;
        }
    }

    public class UserImageDataWriterDAOMySql : UserImageDataWriterDAO { }
    public class UserImageDataWriterDAOMSSQL : UserImageDataWriterDAO { }
    #endregion Writer
}
