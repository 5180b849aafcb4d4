using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// This profiler has been desinged for performance and low-coupling. Collection the profiling
	/// data could be resource intensive by its own. So to avoid the other programmer in knowing about it,
	/// a kind of singleton functionnality was introduced to form a static like class, however using
	/// the singleton of the PowerDesk platform.
	/// </summary>
	public class Profiler
	{
		/// <summary>
		/// Nested OpenStamp/CloseStamp pairs build a tree. Each node's Tag holds its start counter
		/// until it is closed.
		/// </summary>
		private class ProfilerInstance : MarshalByRefObject
		{
			[DllImport("KERNEL32")]
			private static extern bool QueryPerformanceCounter( ref long lpPerformanceCount );

			[DllImport("KERNEL32")]
			private static extern bool QueryPerformanceFrequency( ref long lpFrequency );

			/// <summary>
			/// Returning null gives the remoted instance an unlimited lifetime, so its lease never
			/// expires.
			/// </summary>
			public override object InitializeLifetimeService() {
				return null;
			}

			public void OpenStamp( string label )
			{
				long time = 0;
				QueryPerformanceCounter( ref time );

				// The first open after start or Clear also stamps the root's start time.
				if( mCurrentNode == null )
				{
					mCurrentNode = mRootNode;
					mCurrentNode.Tag  = time;
				}

				TreeNode newNode = new TreeNode( label );
				newNode.Tag	= time;
				mCurrentNode.Nodes.Add( newNode );
				mCurrentNode = newNode;
			}

			public void CloseStamp()
			{
				long time = 0;
				QueryPerformanceCounter( ref time );

				long freq = 0;
				QueryPerformanceFrequency( ref freq );
				double frequency = freq;

				// Elapsed seconds with six decimals. 2,500,000 ticks at a 10,000,000 Hz frequency
				// gives "0.250000".
				string results = string.Format("{0:f6}", (time-(long)(mCurrentNode.Tag))/frequency );
				mCurrentNode.Text = mCurrentNode.Text + " [" + results + "]";

				mCurrentNode = mCurrentNode.Parent;

				// if root node becomes the current node means the profiling is
				// over and has to be reported. So double gravity!
				if( mCurrentNode == mRootNode )
				{
					results = string.Format("{0:f6}", (time-(long)(mCurrentNode.Tag))/frequency );
					mCurrentNode.Text = "Profiler [" + results + "]";
				}
			}
        
			public TreeNode Result
			{
				get
				{
					// Null while any stamp is still open.
					if ( mCurrentNode == mRootNode )
					{
						// profiling is over
						return mRootNode;
					}
					else
					{
						// the profiling is still running
						return null;
					}
				}
			}

			/// <summary>
			/// Clear the profiling.
			/// Useful when the report fails, but the closeStamps count don't fit with
			/// the openStamps count. Which means that the request has to consider TreeNode
			/// == null as a backing to the last profiling state.
			/// When ClearProfiler is called, it repens a new and clean root node.
			/// </summary>
			public void Clear()
			{
				mRootNode = new TreeNode( "Profiler" );
				mCurrentNode = null;
			}

			TreeNode mRootNode = new TreeNode( "Profiler" );
			TreeNode mCurrentNode = null;
		}

		// holds the instance to the singleton.
		static ProfilerInstance sInstance = null;

		public static void OpenStamp( String label )
		{
			GetInstance().OpenStamp( label );
		}

		public static void CloseStamp()
		{
			GetInstance().CloseStamp();
		}

		/// <summary>
		/// ShowReport will raise a Form and display the results when
		/// the profiling is over.
		/// </summary>
		public static void ShowReport()
		{
			// Modal. It shows a notice node when stamps are still open.
			FormResults formResults = new FormResults( GetInstance().Result );
			formResults.ShowDialog();
		}

		public static void Clear()
		{
			GetInstance().Clear();
		}

		static ProfilerInstance GetInstance()
		{
			if(sInstance == null)
			{
				// local cast
				sInstance = (ProfilerInstance) Singleton.GetInstance( "ProfilerInstance",
					new SingletonCreator(CreateProfiler), new object[1] );
			}

			return sInstance;
		}

		public static MarshalByRefObject CreateProfiler( object[] args )
		{
			return new ProfilerInstance();
		}
	}
}
