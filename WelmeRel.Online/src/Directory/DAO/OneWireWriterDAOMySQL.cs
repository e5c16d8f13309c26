/*
 * Adds nothing to OneWireWriterDAOSQL; its constructor only runs the base one.
 */
using System.Data.OleDb;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	internal class OneWireWriterDAOMySQL  : OneWireWriterDAOSQL
	{

		public OneWireWriterDAOMySQL() : base()
		{
		}

	}
}
