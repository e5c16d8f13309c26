/*
 * Abstract business object for a stored instance of a registered type, usable as an ILoadable.
 * Setting its DAO also registers the concrete runtime type with it, and Load reads the row
 * selected by the LoadableType's InstanceID. The LoadableType arrives through SetLoadableType;
 * until then Description reads from an empty value and returns null.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Privitix.DAO;
using Privitix.Reflection.DAO;

namespace Privitix.Reflection
{
	public abstract class TypeInstance : BOItem, ILoadable
	{
		private TypeInstanceDAOSQL m_DAO
		{
			get
			{
				return ( TypeInstanceDAOSQL )this.DaoBaseObject;
			}
		}

		protected override void SetDaoObject( DAOBase daoObject )
		{
			base.SetDaoObject( daoObject );
			m_DAO.SetAssemblyInfo( this.GetType() );
		}

		private LoadableType m_loadableType;

		protected LoadableType LoadableType { get { return m_loadableType; } }

		virtual public string Description
		{
			get
			{
				return this.LoadableType.GetString( "type_description" );
			}
		}

		virtual public int TypeID
		{
			get
			{
				return m_DAO.TypeID;
			}
		}

		internal void SetLoadableType( LoadableType loadableType )
		{
			m_loadableType = loadableType;
		}

		#region ILoadable memebers

		public virtual void Load( LoadableType loadableType )
		{
			this.LoadByID( loadableType.InstanceID );
		}

		public virtual void Install( LoadableType typeInfo )
		{

		}

		public virtual void Upgrade( LoadableType typeInfo )
		{

		}

		public virtual List<Type> Dependencies { get { return null; } }

		#endregion
	}
}
