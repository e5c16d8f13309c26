using Privitix.Serialization;
using Privitix.Geo;

namespace Privitix.Map
{
    /// <summary>
    /// GeoTransform. Used by map data to get pixel position from a lattitude and longitude
    /// </summary>
    [Serialize]
	public struct GeoTransform
	{
		/// <summary>
		/// Origo values are the coordinate of pixel 0,0; the four derivatives give the coordinate
		/// change per pixel step in x and y.
		/// </summary>
		[Serialize]
        public double OrigoEasting;
		[Serialize]
        public double OrigoNorthing;
		[Serialize]
        public double DeDx;
		[Serialize]
        public double DeDy;
		[Serialize]
        public double DnDx;
		[Serialize]
        public double DnDy;
		/// <summary>
		/// True when origo and derivatives are grid coordinates, false when they are geodetic ones,
		/// so consumers pick the conversion by this flag.
		/// </summary>
		[Serialize]
        public bool IsGrid;

        /// <summary>
        /// Create a geotransform program.
        /// </summary>
        /// <param name="origoEasting">                        Origo easting in datum's ( WGS84 or RT90 )  value of the pixel 0,0 </param>
        /// <param name="origoNorthing">                        Origo northing in datum's ( WGS84 or RT90 )  value of the pixel 0,0 </param>
        /// <param name="deDx">                        Coordinate Difference in easting / x pixel</param>
        /// <param name="deDy">                        Coordinate Difference in easting / y pixel</param>
        /// <param name="dnDx">                        Coordinate Difference in northing / x pixel</param>
        /// <param name="dnDy">                        Coordinate Difference in northing / y pixel</param>
        /// <param name="isGrid">                        Is a grid coordinate ( true if this transform if RT90 ) OR WGS84 </param>
        public GeoTransform(double origoEasting, double origoNorthing,  double deDx,
                                    double deDy,
                                    double dnDx,
                                    double dnDy,
                                        bool isGrid		
            )
		{
			// Fields are copied in parameter order; note deDy is easting per y pixel and dnDx is
			// northing per x pixel, the cross terms of the affine pixel transform.
			this.OrigoEasting = origoEasting;
			this.OrigoNorthing = origoNorthing;
			this.DeDx = deDx;
			this.DeDy = deDy;
			this.DnDx = dnDx;
			this.DnDy = dnDy;
			this.IsGrid = isGrid;
		}
	}
}
