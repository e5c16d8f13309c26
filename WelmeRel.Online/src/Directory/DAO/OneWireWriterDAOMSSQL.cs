/*
 * Adds nothing to OneWireWriterDAOSQL; its constructor only runs the base one.
 */
using System.Data.SqlClient;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	internal class OneWireWriterDAOMSSQL  : OneWireWriterDAOSQL
	{
		public OneWireWriterDAOMSSQL() : base()
		{
		}
	}
}
