/*
 * MySQL variant; all of its behaviour comes from ServerVersionCollectionDAOSQL.
 */
using Privitix.DAO;

namespace Privitix.Install.DB.DAO
{
   public class ServerVersionCollectionDAOMySQL : ServerVersionCollectionDAOSQL
   {
   }
}
