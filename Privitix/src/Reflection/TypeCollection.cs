/*
 * List of registered types backed by a TypeCollectionDAOSQL taken from the reflection DAO factory.
 * Each Load method hands its query to the DAO. The other methods pass a LoadableType's assembly
 * and type name, plus the fields that operation needs, to the matching DAO call. The indexer hands
 * back items as LoadableType values.
 */
using System;
using System.Reflection;

using Privitix.Reflection.DAO;
using Privitix.DAO;

namespace Privitix.Reflection
{
	public class TypeCollection : BOList
	{
		public TypeCollection()
		{
			// The DAO must be set before any other call, because m_DAO casts DaoBaseObject to
			// TypeCollectionDAOSQL on every access.
			this.SetDaoObject( ReflectionDAOFactory.GetDAOFactory().TypeCollectionDAOSQL() );
		}

		private TypeCollectionDAOSQL m_DAO
		{
			get
			{
				return ( TypeCollectionDAOSQL )this.DaoBaseObject;
			}
		}

		public void LoadAll() { m_DAO.LoadAll(); }
		public void LoadDeleted() { m_DAO.LoadDeleted(); }
		public void Load() { m_DAO.Load(); }
		/// <summary>
		/// Extender calls this to find all registered subclasses of itself.
		/// </summary>
		public void LoadByBaseType( Type baseType ) { m_DAO.LoadByBaseType( baseType ); }

		public void AddTypeInfo( LoadableType typeInfo )
		{
			// The ID, old version and load arguments of typeInfo are not passed on.
			m_DAO.AddTypeInfo( typeInfo.AssemblyName, typeInfo.TypeName, typeInfo.BaseType, typeInfo.TypeDescription, typeInfo.BaseTypeDescription, typeInfo.Version );
		}

		public void RemoveTypeInfo( LoadableType typeInfo )
		{
			m_DAO.RemoveTypeInfo( typeInfo.AssemblyName, typeInfo.TypeName );
		}

		public void RemoveTypeInfoPermanently( LoadableType typeInfo )
		{
			m_DAO.RemoveTypeInfoPermanently( typeInfo.AssemblyName, typeInfo.TypeName );
		}

		public bool ContainsTypeInfo( LoadableType typeInfo )
		{
			return m_DAO.ContainsTypeInfo( typeInfo.AssemblyName, typeInfo.TypeName );
		}

		public bool ContainsTypeInfoVersion( LoadableType typeInfo, out Version dbInDB )
		{
			return m_DAO.ContainsTypeInfoVersion( typeInfo.AssemblyName, typeInfo.TypeName, typeInfo.Version, out dbInDB );
		}

		public virtual int GetTypeInfoDatabaseID( LoadableType typeInfo )
		{
			return m_DAO.GetTypeInfoDatabaseID( typeInfo.AssemblyName, typeInfo.TypeName );
		}

		public void UpdateVersion( LoadableType typeInfo )
		{
			m_DAO.UpdateVersion( typeInfo.AssemblyName, typeInfo.TypeName, typeInfo.Version );
		}

		public void UpdateDescription( LoadableType typeInfo )
		{
			m_DAO.UpdateDescription( typeInfo.AssemblyName, typeInfo.TypeName, typeInfo.TypeDescription, typeInfo.BaseTypeDescription );
		}

		public void UpdateAssemblyName( LoadableType oldType, LoadableType newType )
		{
			// Both update methods require matching type names and give the DAO the old assembly
			// name and type name along with the new value.
			if( oldType.TypeName != newType.TypeName )
			{
				throw new InvalidOperationException( string.Format( "TypeName mismatch old:{0}, new:{1}", oldType, newType ) );
			}

			m_DAO.UpdateAssemblyName( oldType.AssemblyName, newType.AssemblyName, oldType.TypeName );
		}

		public void UpdateBaseTypeName( LoadableType oldType, LoadableType newType )
		{
			if( oldType.TypeName != newType.TypeName )
			{
				throw new InvalidOperationException( string.Format( "TypeName mismatch old:{0}, new:{1}", oldType, newType ) );
			}

			m_DAO.UpdateBaseTypeName( oldType.AssemblyName, oldType.TypeName, newType.BaseType );
		}

		public bool IsDeleted( LoadableType typeInfo )
		{
			return m_DAO.IsDeleted( typeInfo.AssemblyName, typeInfo.TypeName );
		}

		public Nullable<LoadableType> LastInserted { get { return m_DAO.LastInserted; } }

		public void Undelete( LoadableType typeInfo )
		{
			// This alone passes the whole LoadableType instead of its name fields.
			m_DAO.Undelete( typeInfo );
		}

		/// <summary>
		/// The getter unboxes the DAO's item, so a non-LoadableType item throws; the setter writes
		/// through the base list.
		/// </summary>
		public override object this[int index] { get { return ( LoadableType )m_DAO[index]; } set { base[index] = value; } }

		protected override Type GetItemType()
		{
			return null;
		}
	}
}
