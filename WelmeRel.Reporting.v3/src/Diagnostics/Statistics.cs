using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.Diagnostics
{
	/// <summary>
	/// The statistics of one provider run: time spent per profiling label and the checkpoints
	/// that were (re)processed, with their errors.
	/// </summary>
	[Serialize]
	[XmlRoot("Statistics")]
	public class Statistics
	{
		public Statistics()
		{
			Profiles = new List<ProfileTime>();
			Checkpoints = new List<CheckpointInfo>();
		}

		[Serialize("id")]
		[XmlIgnore]
		public int ID { get; set; }

		/// <summary>
		/// Name of the provider that ran.
		/// </summary>
		[Serialize]
		[XmlAttribute("name")]
		public string Name { get; set; }

		[Serialize]
		[XmlAttribute("started")]
		public DateTime Started { get; set; }

		[Serialize]
		[XmlAttribute("ended")]
		public DateTime Ended { get; set; }

		[Serialize(ArrayItemType = typeof(ProfileTime))]
		[XmlArray("Profiles")]
		[XmlArrayItem("Profile")]
		public List<ProfileTime> Profiles { get; set; }

		[Serialize(Name = "checkpoints", ArrayItemType = typeof(CheckpointInfo))]
		[XmlArray("Checkpoints")]
		[XmlArrayItem("Checkpoint")]
		public List<CheckpointInfo> Checkpoints { get; set; }

		/// <summary>
		/// The checkpoints by the day they started on (for display).
		/// </summary>
		[Serialize]
		[XmlIgnore]
		public CheckpointInfoView CheckpointView
		{
			get { return new CheckpointInfoView(Checkpoints); }
		}
	}

	/// <summary>
	/// Time spent under one profiling label.
	/// </summary>
	[Serialize]
	public class ProfileTime
	{
		[Serialize]
		[XmlAttribute("label")]
		public string Label { get; set; }

		[Serialize]
		[XmlAttribute("count")]
		public int Count { get; set; }

		[Serialize]
		[XmlAttribute("ms")]
		public double Milliseconds { get; set; }
	}
}
