/*
 * Holds per-camera progress for a picture request as parallel lists of camera indexes, steps and
 * filenames. A cursor selects one entry in every list, and Name, Step and CameraIndex read and
 * write through it. StartNextCamera advances the cursor, and GetFileNames and GetErrorCount
 * summarise the lists once the work is done. ToString writes the state as pipe-separated Cmr, Idx,
 * Step and Name entries, and the string constructor reads that form back, so the state can be
 * stored between calls.
 */
using System;
using System.Collections.Generic;
using Privitix.Collections;

namespace WelmeRel.Jalneria.Camera
{
    public class TakeOnePictureState
    {
        /// <summary>
        /// Cursor into all three lists. StartNextCamera only ever increments it and never moves it
        /// past the last camera.
        /// </summary>
        int m_currentIndex = 0;
        List<int> m_listCameraIndexes;

        public TakeOnePictureState( IList<int> cameraIndexes )
        {
            // Null or empty input is rejected, so index 0 is a valid camera for any state built by
            // this constructor.
            if( cameraIndexes == null || cameraIndexes.Count == 0 )
            {
                throw new ArgumentException( "cameraIndexes" );
            }

            // The input list is copied, so later changes to the caller's list do not affect this
            // state.
            m_listCameraIndexes = new List<int>( cameraIndexes );

            m_listNames = new List<string>();
            m_listSteps = new List<TakeOnePictureState.Steps>();

            // Adds one step and one name per camera, which keeps the three lists the same length
            // for the cursor.
            for( int i = 0; i < cameraIndexes.Count; i++ )
            {
                m_listSteps.Add( TakeOnePictureState.Steps.NotStarted );
                m_listNames.Add( "" );
            }
        }

        /// <summary>
        /// A null or empty string skips parsing and leaves all three lists null.
        /// </summary>
        public TakeOnePictureState( string strState )
        {
            m_ParseSateString( strState );
        }

        List<string> m_listNames;
        public string Name
        {
            get { return m_listNames[ m_currentIndex ]; }
            set { m_listNames[ m_currentIndex ] = value; }
        }

        public enum Steps { NotStarted, RequestSent, AckReceived, Error };
        List<TakeOnePictureState.Steps> m_listSteps;
        public TakeOnePictureState.Steps Step
        {
            get { return m_listSteps[ m_currentIndex ]; }
            set { m_listSteps[ m_currentIndex ] = value; }
        }

        public int CameraIndex
        {
            get { return m_listCameraIndexes[ m_currentIndex ]; }
        }

        /// <summary>
        /// Returns false and leaves the cursor on the last camera when no camera follows. With 2
        /// cameras, the first call moves the cursor from 0 to 1 and the second call returns false.
        /// </summary>
        public bool StartNextCamera()
        {
            if( m_currentIndex + 1 < m_listCameraIndexes.Count )
            {
                m_currentIndex = m_currentIndex + 1;
                return true;
            }

            return false;
        }

        public int CameraCount
        {
            get { return m_listCameraIndexes.Count; }
        }

        /// <summary>
        /// Yields names lazily, in list order, only for cameras whose step is AckReceived. Failed
        /// or unanswered cameras are skipped.
        /// </summary>
        public IEnumerable<string> GetFileNames()
        {
            for( int i = 0; i < m_listNames.Count; i++ )
            {
                if( m_listSteps[ i ] == Steps.AckReceived )
                {
                    yield return m_listNames[ i ];
                }
            }
        }

        /// <summary>
        /// Get the number of cameras that gave an error.
        /// </summary>
        public int GetErrorCount()
        {
            return Enumerable.Count<Steps>( m_listSteps, s=>s==Steps.Error );
        }

        #region Serialization of state.

        void m_ParseSateString( string strCustomState )
        {
            if( !string.IsNullOrEmpty( strCustomState ) )
            {
                // Each '|' part is split at ':' into a key and a value. Unknown keys are ignored,
                // and a repeated key replaces the earlier value.
                string[] arr = strCustomState.Split( '|' );
                foreach( string str in arr )
                {
                    string[] arrKeyValue = str.Split( ':' );

                    if( arrKeyValue[ 0 ] == "Cmr" )
                        m_listCameraIndexes = new List<int>( CameraStateHelper.ReadList<int>( arrKeyValue[ 1 ], delegate( string s ) { return int.Parse( s ); } ) );
                    else if( arrKeyValue[ 0 ] == "Idx" )
                        m_currentIndex = int.Parse( arrKeyValue[ 1 ] );
                    else if( arrKeyValue[ 0 ] == "Step" )
                        m_listSteps = new List<TakeOnePictureState.Steps>( CameraStateHelper.ReadList<TakeOnePictureState.Steps>( arrKeyValue[ 1 ], delegate( string s ) { return (TakeOnePictureState.Steps) Enum.Parse( typeof( TakeOnePictureState.Steps ), s ); } ) );
                    else if( arrKeyValue[ 0 ] == "Name" )
                        m_listNames = new List<string>( CameraStateHelper.ReadList<String>( arrKeyValue[ 1 ], delegate( string s ) { return s; } ) );
                }

                // When no Cmr entry is present, a single camera with index 1 is assumed and the
                // cursor is reset to 0.
                if( m_listCameraIndexes == null )
                {
                    // This is here for backwards compatibility.
                    m_listCameraIndexes = new List<int>( new int[] { 1 } );
                    m_currentIndex = 0;
                }
            }
        }

        public override string ToString()
        {
            // Cameras [1,2] with the cursor at 1 are written as
            // Cmr:list|Idx:1|Step:list|Name:list, each list formatted by
            // CameraStateHelper.WriteList. Steps are written by enum name and parsed back with
            // Enum.Parse.
            return string.Format( "{0}:{1}|{2}:{3}|{4}:{5}|{6}:{7}",
                "Cmr",
                CameraStateHelper.WriteList<int>( m_listCameraIndexes, delegate( int i ) { return i.ToString(); } ),
                "Idx",
                m_currentIndex,
                "Step",
                CameraStateHelper.WriteList<Steps>( m_listSteps, delegate( Steps s ) { return Enum.GetName( typeof( Steps ), s ); } ),
                "Name",
                CameraStateHelper.WriteList<String>( m_listNames, delegate( String s ) { return s; } )
            );
        }
        #endregion
    }
}
