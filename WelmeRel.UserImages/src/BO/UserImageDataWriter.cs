/*
 * Exposes one user image row as a business object whose properties read and write a writer DAO,
 * turning the DAO's raw image and thumbnail bytes into Base64 strings and back. The constructor
 * attaches a fresh DAO from the factory singleton, and every property goes through the private DAO
 * accessor, which casts the object stored by the base class. The static removal methods don't
 * build a business object at all. Each fetches its own DAO for a single delete.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.UserImages.DataAccess;

namespace WelmeRel.UserImages.BO
{
    public class UserImageDataWriter : BOBase
    {
        public UserImageDataWriter()
        {
            // The DAO must be attached here because every property below reaches it through the
            // DAO accessor.
            this.SetDaoObject(m_getDAO());
        }

        public int ID
        {
            get
            {
                return this.DAO.ID;
            }
        }

        public int UserId
        {
            get
            {
                return this.DAO.UserId;
            }
            set
            {
                this.DAO.UserId = value;
            }
        }

        public string Image
        {
            get
            {
                // Produces bare Base64 with no data URI prefix, unlike the reader DAO, which
                // prepends one.
                return Convert.ToBase64String(this.DAO.Image);
            }
            set
            {
                // Input must be bare Base64, because a data URI header makes FromBase64String
                // throw a FormatException; UserImageValidator.RemoveBase64Headers strips such a
                // header.
                this.DAO.Image = Convert.FromBase64String(value);
            }
        }

        public string Thumbnail
        {
            get
            {
                return Convert.ToBase64String(this.DAO.Thumbnail);
            }
            set
            {
                this.DAO.Thumbnail = Convert.FromBase64String(value);
            }
        }


        public int Width
        {
            get
            {
                return this.DAO.Width;
            }
            set
            {
                this.DAO.Width = value;
            }
        }

        public int Height
        {
            get
            {
                return this.DAO.Height;
            }
            set
            {
                this.DAO.Height = value;
            }
        }

        public bool IsPrimaryImage
        {
            get
            {
                return this.DAO.IsPrimaryImage;
            }
            set
            {
                this.DAO.IsPrimaryImage = value;
            }
        }

        public DateTime CreatedAt
        {
            get
            {
                return this.DAO.CreatedAt;
            }
            set
            {
                this.DAO.CreatedAt = value;
            }
        }

        // There is no reason to implement a UserImageBO class containing all the fields in the database.
        // We never instantiate such an object; only read, write or remove it.

        public static void RemoveMany(int userId, IEnumerable<int> imageIds)
        {
            var dao = m_getDAO();
            // Only ids that also belong to userId are deleted, and a null or empty list returns
            // without touching the database.
            dao.RemoveMany(userId, imageIds);
        }

        /// <summary>
        /// Removes every image associated with a user.
        /// </summary>
        public static void RemoveAllForUser(int userId)
        {
            var dao = m_getDAO();
            // The DAO ignores user ids below 1, so RemoveAllForUser(0) deletes nothing.
            dao.RemoveAllForUser(userId);
        }

        #region Private properties and methods

        private UserImageDataWriterDAO DAO
        {
            // Valid only for instances built by the constructor, which stores a
            // UserImageDataWriterDAO.
            get { return (UserImageDataWriterDAO)this.DaoBaseObject; }
        }

        private static UserImageDataWriterDAO m_getDAO()
        {
            return UserImageDAOFactory.GetDAOFactory().GetUserImageDataWriterDAO();
        }
        #endregion Private properties and methods
    }
}
