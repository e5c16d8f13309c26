/*
 * Abstract reader that turns rows of the location table into Location objects, with lookups by
 * category, bounding box, ID and nearest position. Each query first writes its SQL into m_strSQL
 * and then enumerates Execute, mapping each row through the overridable ReaderToBag. The
 * IEnumerable methods are iterators, so no SQL is built or run until the caller enumerates them.
 * QueryNearest narrows candidates with hid key ranges plus a bounding box before ordering by
 * distance.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;
using Privitix.Geo;
using Privitix.Geo.DAO;
using Privitix.Geo.Index;

namespace WelmeRel.PointsOfInterest.DAO
{
	public abstract class LocationReaderDAO : SpatialReaderDAO
	{
		public abstract IEnumerable<Location> QueryLocations(string strQuery,
			int[] arrCategoryIDs, int iLimit, bool bQueryCustomFieldValues);

		public abstract IEnumerable<Location> GetLocationsByPosition(
			int[] arrCategoryIDs, double dblDistance, double dblFactor,
			double dblLon, double dblLat, double dblLon1, double dblLon2,
			double dblLat1, double dblLat2, int iZoom, int iLimit, int iOffset);

		public IEnumerable<Location> QueryNearest(Position position,
			double dblTolerance, int[] arrCategoryIDs)
		{
			// With no categories no row can match, so nothing is yielded and the database is not
			// queried.
			if (arrCategoryIDs == null || arrCategoryIDs.Length == 0)
				yield break;

			QueryResult result = null;

			// A negative tolerance means no distance limit, so the nearest locations are found by
			// index key instead of inside a box.
			if (dblTolerance < 0)
			{
				// Sort by nearest hid AND cat-list is descending
				// This is an optimization for nearest query.
				// (Only valid since the 'distance comparision' is used,
				// no road distance is calculated.
				ulong hid = Index.PositionToKey(position);
				// For each requested category this picks the largest hid at or below the
				// position's key and the smallest hid at or above it, with diff as the key gap,
				// and orders the rows by that gap.
				string strSortByHID =
					"SELECT * FROM " +
					"(SELECT " + hid + " - MAX(hid) AS diff, MAX(hid) AS hid " +
					"FROM location WHERE hid <= " + hid + " " +
					"GROUP BY location_category_id " +
					"HAVING location_category_id IN " + DAOBase.BuildWhereInSQLString(arrCategoryIDs) +
					" UNION SELECT  MIN(hid) - " + hid + " AS diff, MIN(hid) AS hid " +
					"FROM location WHERE hid >= " + hid + " " +
					"GROUP BY location_category_id " +
					"HAVING location_category_id IN " + DAOBase.BuildWhereInSQLString(arrCategoryIDs) +
					") AS Q1 " +
					"WHERE hid IS NOT NULL " +
					"ORDER BY diff";

				result = QueryNearest(position, "location", "hid", strSortByHID);
			}
			else
			{
				// The box edges are the points reached by moving the tolerance east (90), west
				// (270), south (180) and north (0) from the position.
				BoundingBox box = new BoundingBox(
					position.Move(dblTolerance, 90).Longitude,
					position.Move(dblTolerance, 270).Longitude,
					position.Move(dblTolerance, 180).Latitude,
					position.Move(dblTolerance, 0).Latitude);

				result = Index.GetRanges(box, 128);
			}

			if (result != null)
			{
				m_strSQL = "SELECT l.* FROM location l JOIN location_category c ON " +
					"c.location_category_id = l.location_category_id WHERE " +
					BuildBoundingBoxWhere(result.Bounds, "l.lat", "l.lon") + " AND " +
					BuildRangeWhere(result.Ranges, "l.hid") +
					" AND l.location_category_id IN " +
					DAOBase.BuildWhereInSQLString(arrCategoryIDs) +
					" ORDER BY " + BuildDistanceSelectField(null, position, "l.lat", "l.lon");
			
				foreach (IDataReader dr in Execute())
				{
					Location bag = ReaderToBag(dr);
					// The box and key ranges cover more than the circle, so a non-negative
					// tolerance checks each row's exact distance; a negative tolerance passes
					// every row.
					if (dblTolerance < 0 || bag.Position.Distance(position) <= dblTolerance)
						yield return bag;
				}
			}
		}

		public Location GetByID(long iLocationID)
		{
			// Returns the first matching row, or null when no location has this ID.
			Location bag = null;
			m_strSQL = "SELECT l.* FROM location l WHERE l.location_id = " + iLocationID;
			foreach (IDataReader dr in Execute())
			{
				bag = ReaderToBag(dr);
				break;
			}

			return bag;
		}

		public IEnumerable<Location> GetByCategory(int[] arrCategories)
		{
			m_strSQL = "SELECT l.* FROM location l WHERE " +
				"l.location_category_id IN " +
				DAOBase.BuildWhereInSQLString(arrCategories);

			foreach (IDataReader dr in Execute())
				yield return ReaderToBag(dr);
		}

		public IEnumerable<Location> GetByBoundingBox(BoundingBox box)
		{
			// Bounds are inclusive; Y is latitude and X is longitude.
			m_strSQL = "SELECT l.* FROM location l WHERE " +
				"l.lat <= " + DoubleToString(box.MaxY) + " AND " +
				"l.lat >= " + DoubleToString(box.MinY) + " AND " +
				"l.lon <= " + DoubleToString(box.MaxX) + " AND " +
				"l.lon >=" + DoubleToString(box.MinX);

			foreach (IDataReader dr in Execute())
				yield return ReaderToBag(dr);
		}

		protected virtual Location ReaderToBag(IDataReader dr)
		{
			// Position takes longitude first, then latitude.
			return new Location(
				GetLong(dr, "location_id"),
				new Position(GetDouble(dr, "lon"), GetDouble(dr, "lat")),
				GetString(dr, "country_name"),
				GetString(dr, "city_name"),
				GetString(dr, "postal_code_number"),
				GetString(dr, "street_name"),
				GetString(dr, "street_number"),
				GetString(dr, "street_box"),
				GetString(dr, "address"),
				GetString(dr, "administrative_area_name"),
				GetString(dr, "sub_administrative_area_name"),
				GetString(dr, "point_of_interest"),
				GetString(dr, "description"),
				GetInteger(dr, "location_category_id"));
		}

		protected string DoubleToString(double value)
		{
			// double.ToString follows the current culture, so a comma decimal separator becomes
			// the dot SQL expects, e.g. "4,35" becomes "4.35".
			return value.ToString().Replace(',', '.');
		}
	}
}
