using System;
using System.IO;
using Privitix.Directory;
using Privitix.Map;
using Privitix.Map.Service;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class MapCatalogueTests
	{
		public MapCatalogueTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// The map catalogue (025 through 027's map service): refreshing the maps folder imports each new MapData.xml into the
		/// catalogue with its virtual path, once; a MapData.xml without its projection is reported and not imported.
		/// </summary>
		[Fact]
		public void RefreshImportsNewMapDataOnce()
		{
			string strMaps = Path.Combine(Path.GetTempPath(), "m21-maps-" + Guid.NewGuid().ToString("N"));
			string strMapData = "<MapData><Name>North</Name><Bitmap><TileSize><Width>256</Width><Height>256</Height></TileSize>" +
				"<TotalSize><Width>1024</Width><Height>512</Height></TotalSize></Bitmap><Geo><Datum><Name>WGS84</Name>" +
				"<SemiMajorAxis>6378137</SemiMajorAxis><E2>0.00669438</E2></Datum><BoundingBox><MinE>17.9</MinE><MinN>59.2</MinN>" +
				"<MaxE>18.2</MaxE><MaxN>59.4</MaxN></BoundingBox></Geo>";
			strMapData = strMapData.Replace("><", ">\n<"); // one element a line, as the map tools write it
			System.IO.Directory.CreateDirectory(Path.Combine(strMaps, "north"));
			System.IO.Directory.CreateDirectory(Path.Combine(strMaps, "broken"));
			File.WriteAllText(Path.Combine(strMaps, "north", "MapData.xml"), strMapData + "<Projection><Type>1</Type><OrigoE>17.9</OrigoE>" +
				"<OrigoN>59.4</OrigoN><DEDX>0.0003</DEDX><DNDY>-0.0004</DNDY></Projection></MapData>".Replace("><", ">\n<"));
			File.WriteAllText(Path.Combine(strMaps, "broken", "MapData.xml"), strMapData + "</MapData>");
			try
			{
				Facade facade = new Facade();
				ImportMapDataResult result = facade.RefreshMapData(SiteAdminUser.ApplicationID, strMaps, null);
				Assert.Equal("North", Assert.Single(result.NewMapData).Name);
				Assert.Single(result.ImportErrors);
				Assert.Equal("Maps/north", GatewayFixture.Scalar("SELECT virtual_path FROM map_data WHERE name = 'North'"));
				Assert.Empty(facade.RefreshMapData(SiteAdminUser.ApplicationID, strMaps, null).NewMapData);

				// A MapData.xml written without line breaks imports as well.
				System.IO.Directory.CreateDirectory(Path.Combine(strMaps, "south"));
				File.WriteAllText(Path.Combine(strMaps, "south", "MapData.xml"), (strMapData + "<Projection><Type>1</Type><OrigoE>17.9</OrigoE>" +
					"<OrigoN>59.4</OrigoN><DEDX>0.0003</DEDX><DNDY>-0.0004</DNDY></Projection></MapData>").Replace("\n", "").Replace(">North<", ">South<"));
				Assert.Equal("South", Assert.Single(facade.RefreshMapData(SiteAdminUser.ApplicationID, strMaps, null).NewMapData).Name);

				// Another XML file beside a map is no map data: only the broken map is reported.
				File.WriteAllText(Path.Combine(strMaps, "south", "Legend.xml"), "<Legend><Name>South</Name></Legend>");
				Assert.Single(facade.RefreshMapData(SiteAdminUser.ApplicationID, strMaps, null).ImportErrors);
			}
			finally
			{
				System.IO.Directory.Delete(strMaps, true);
			}
		}

		/// <summary>The map service's facade in the SiteAdmin administrator's session.</summary>
		private class Facade : MapServiceBase
		{
			private readonly Session m_session = SiteAdminUser.Login();

			protected override int GetSessionID
			{
				get { return m_session.ID; }
			}
		}
	}
}
