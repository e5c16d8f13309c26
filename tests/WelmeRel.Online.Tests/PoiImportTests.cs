using System;
using System.IO;
using System.Text;
using Privitix.DAO;
using WelmeRel.Import;
using WelmeRel.PointsOfInterest;
using WelmeRel.PointsOfInterest.Import;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class PoiImportTests
	{
		public PoiImportTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// The POI import (052 with the POI import plug-in that 098's import control loads): a CSV file imported into a new category
		/// as the import control's button does it; imported again, the point with the same custom ID is found through
		/// the import references and updated instead of added twice.
		/// </summary>
		[Fact]
		public void ReimportedPointIsUpdatedThroughItsImportReference()
		{
			string strAppGuid = Guid.NewGuid().ToString();
			LocationCategoryWriter category = new LocationCategoryWriter();
			category.Name = "Imported";
			category.ApplicationID = DeviceUser.Application.ID;
			category.GeocodingTolerance = 100;
			category.GeocodingAddressOptions = LocationCategoryWriter.AddressOptions.None;
			category.Update();

			Assert.Equal(0L, Import("59.3293,18.0686,Depot,Main depot,D-1", category.ID, strAppGuid));
			long lLocationID = Import("59.3300,18.0700,Depot north,Moved depot,D-1", category.ID, strAppGuid);
			Assert.True(lLocationID > 0);
			Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM location WHERE location_category_id = " + category.ID)));
			Assert.Equal(lLocationID, new ImportRefReader().GetByCustomIDAndApplicationGuid(typeof(Privitix.Geo.Location).FullName, "D-1", strAppGuid).RefID);
		}

		/// <summary>
		/// 063's POI cache, whose grid cells load on a first search: a search whose radius reaches over the edge of its
		/// cell into the next one, in an area not searched before, finds the point lying beside it in its own cell.
		/// </summary>
		[Fact]
		public void FirstSearchOverACellEdgeFindsThePointInItsOwnCell()
		{
			LocationCategoryWriter category = new LocationCategoryWriter();
			category.Name = "Edge";
			category.ApplicationID = DeviceUser.Application.ID;
			category.Update();
			Import("61.0985,15.1200,Sawmill,Beside the cell edge,S-1", category.ID, Guid.NewGuid().ToString());
			long lLocationID = Convert.ToInt64(GatewayFixture.Scalar("SELECT location_id FROM location WHERE location_category_id = " + category.ID));

			Assert.Contains(POICache.GetCache().Find(new Privitix.Geo.Position(15.12, 61.099), 200), l => l.ID == lLocationID);
		}

		/// <summary>One CSV line imported as the import control imports its file; the existing location's ID or 0.</summary>
		private static long Import(string strLine, int iCategoryID, string strAppGuid)
		{
			string strCsv = "Latitude,Longitude,Name,_Description,_Custom ID\n" + strLine + "\n";
			PointOfInterestBag item = new CsvParser().Parse(new MemoryStream(Encoding.UTF8.GetBytes(strCsv)))[0];
			using (AutoTransaction transaction = new AutoTransaction())
			{
				long lSaved = POIManager.SaveBag(null, new ImportRefReader(), new LocationReader(), item, iCategoryID, strAppGuid);
				transaction.Commit();
				return lSaved;
			}
		}
	}
}
