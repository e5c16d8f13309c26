/*
 * Business-object wrapper over the server version DAO that the factory picks for the database
 * type. LoadAll, AddVersion and Versions pass straight through to that DAO.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Privitix.Install.DB.DAO;
using Privitix.DAO;

namespace Privitix.Install.DB
{
   public class ServerVersionCollection : BOList
   {
      public ServerVersionCollection()
      {
         SetDaoObject(InstallDBDAOFactory.GetDAOFactory().GetAssemblyVersionCollectionDAO());
      }

      private ServerVersionCollectionDAOSQL DAO
      {
         get
         {
            return (ServerVersionCollectionDAOSQL)DaoBaseObject;
         }
      }

      public virtual void LoadAll()
      {
         DAO.LoadAll();
      }

      public virtual void AddVersion(ServerVersion version)
      {
         DAO.AddVersion(version);
      }

      public virtual IEnumerable<ServerVersion> Versions
      {
         get
         {
            return DAO.Versions;
         }
      }

      /// <summary>
      /// value must be a boxed ServerVersion, because unboxing anything else, null included,
      /// throws. The match is on the version string only, over whatever rows the DAO has loaded.
      /// </summary>
      public override bool Contains(object value)
      {
         bool contains = false;
         foreach (ServerVersion serverVersion in Versions)
         {
            if (serverVersion.Version == ((ServerVersion)value).Version)
            {
               contains = true;
               break;
            }
         }

         return contains;
      }


      /// <summary>
      /// Reads come from the DAO's indexer, while writes go through the base list.
      /// </summary>
      public override object this[int index]
      {
         get
         {
            return DAO[index];
         }
         set
         {
            base[index] = value;
         }
      }

      protected override Type GetItemType()
      {
         throw new Exception("The method or operation is not implemented.");
      }
   }

}
