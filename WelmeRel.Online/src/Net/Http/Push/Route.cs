using System;
using Privitix.Directory;

namespace WelmeRel.Online.Net.Http.Push
{
	/// <summary>
	/// Routing protocol
	/// </summary>
	public struct Route
	{
		// Predicate to custom filter messages
		public delegate Boolean FilterPredicate(IPushMessage item, Session session);

		#region enum RouteType
		/// <summary>
		///  Describes what type of reciever the route has
		/// </summary>
		public enum RouteType
		{
			/// <summary>
			/// Route IDs only mean something together with the RouteType. Broadcast and Custom
			/// always carry 0.
			/// </summary>
			Broadcast = 0,		// Anyone can get this message, note that this is the only route type not requiring a route id
			User = 1,			// Only the connections associated with a specific user recieves this type
			Connection = 2,		// A specific connection must recieve this message
			Application = 3,	// A specific application must recieve this message
			Custom = 4			// A custom filter predicate is employed
		}
		#endregion

		#region Static methods
		/// <summary>
		/// Defines a route that is send to all connections belonging to a certain user
		/// </summary>
		/// <param name="iUserID">Id of user or API key</param>
		/// <returns>The route object</returns>
		public static Route CreateUserRoute(Int32 iUserID)
		{
			return new Route(iUserID, RouteType.User);
		}

		/// <summary>
		/// Creates a route that is sent to a specific connection
		/// </summary>
		/// <param name="iUserID">Id of the connection</param>
		/// <returns>The route object</returns>
		public static Route CreateConnectionRoute(Int32 iUserID)
		{
			return new Route(iUserID, RouteType.Connection);
		}

		/// <summary>
		/// Creates a route that is sent to a specific application
		/// </summary>
		/// <param name="iApplicationID">Id of application, this is the site ID used when communicating with WelmeRel</param>
		/// <returns>Theroute object</returns>
		public static Route CreateApplicationRoute(Int32 iApplicationID)
		{
			return new Route(iApplicationID, RouteType.Application);
		}

		/// <summary>
		/// A broadcase, will be sent to anyone
		/// </summary>
		/// <returns>The route object</returns>
		private static readonly Route BROADCAST = new Route(0, RouteType.Broadcast);
		/// <summary>
		/// Always returns the same shared broadcast instance.
		/// </summary>
		public static Route CreateBroadcasRoute()
		{
			return BROADCAST;
		}

		/// <summary>
		/// Creates a custom route, this uses a custom predicate to determine if an item should be accepted
		/// </summary>
		/// <param name="predicate">The predicate to use</param>
		/// <returns>The complete route object</returns>
		public static Route CreateCustomRoute(FilterPredicate predicate)
		{
			return new Route(0, RouteType.Custom, predicate);
		}
		#endregion

		// Disallow creation without static constructors
		private Route(Int64 id, RouteType type)
			: this(id, type, null)
		{ }

		private Route(Int64 id, RouteType type, FilterPredicate filter)
		{
			// A Custom route with no predicate would have nothing to filter with, so it is
			// rejected at creation.
			if (type == RouteType.Custom && filter == null)
				throw new ArgumentException("You must specify a filter predicate when using RouteType.Custom");

			m_ID = id;
			m_type = type;
			m_filter = filter;
		}

		#region Properties
		public Int64 ID
		{
			get
			{
				return m_ID;
			}
		}

		public RouteType Type
		{
			get
			{
				return m_type;
			}
		}

		public FilterPredicate Filter
		{
			get
			{
				return m_filter;
			}
		}
		#endregion

		/// <summary>
		/// Stringify
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Only the type is printed; the ID and filter are left out.
			return String.Format("Type = {0}", m_type);
		}

		#region Variables
		private Int64 m_ID;
		private RouteType m_type;
		private FilterPredicate m_filter;
		#endregion
	}
}
