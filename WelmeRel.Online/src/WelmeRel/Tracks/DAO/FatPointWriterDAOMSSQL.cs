/*
 * Concrete fat point writer that inherits row building; its GetItemType throws
 * NotImplementedException.
 */
using System;

namespace WelmeRel.Tracks.DAO
{
	public class FatPointWriterDAOMSSQL : FatPointWriterDAOSQL
	{
		public FatPointWriterDAOMSSQL ()
		{
		}

		protected override Type GetItemType ()
		{
			throw new NotImplementedException("Not implemented");
		}

	}
}
