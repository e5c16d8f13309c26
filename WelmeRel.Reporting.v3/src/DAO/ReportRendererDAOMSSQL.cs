/*
 * Inherits everything from ReportRendererDAOSQL unchanged, as the MSSQL renderer type.
 */
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
	public class ReportRendererDAOMSSQL : ReportRendererDAOSQL
	{
	}
}
