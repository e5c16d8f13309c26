using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Online.Services.News
{
	/// <summary>
	/// A pice of news.
	/// </summary>
	[Serialize]
	[XmlRoot("NewsItem")]
	public class NewsItem
	{
		/// <summary>
		/// The title of the news
		/// </summary>
		[Serialize("title")]
		[XmlElement("Title")]
		public string Title { get; set; }

		/// <summary>
		/// A shortened and html stripped version.
		/// </summary>
		[Serialize("description")]
		[XmlElement("Description")]
		public string Description { get; set; }

		/// <summary>
		/// The link to more info.
		/// </summary>
		[Serialize("link")]
		[XmlElement("Link")]
		public string LinkToInfo { get; set; }

		/// <summary>
		/// Date the News is published.
		/// </summary>
		[Serialize("date")]
		[XmlElement("Date")]
		public string DatePublished { get; set; }
	}

	/// <summary>
	/// This is a collection of news to be displayed in the user client. 
	/// </summary>
	[Serialize]
	[XmlRoot("SiteAdminNews")]
	public class SiteAdminNews
	{
		/// <summary>
		/// Get a list of NewsItems.
		/// </summary>
		[Serialize]
		[XmlArray("NewsItemList")]
		[XmlArrayItem("NewsItem", typeof(NewsItem))]
		public List<NewsItem> News { get; set; }
	}
}
