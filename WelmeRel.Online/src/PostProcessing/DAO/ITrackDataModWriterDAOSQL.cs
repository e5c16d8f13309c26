/*
 * Contract for storing one TPModification against a track info ID and a post-processor ID.
 */
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing.DAO
{
	public interface ITrackDataModWriterDAOSQL
	{
		void Add(TPModification tpMod, int iTrackInfoID, int iPostProcessorID);
	}
}
