using System;
using System.IO;
using System.Drawing;
using System.Reflection;

namespace Matrox.ResourceManagement
{
	public class SolvitraResourceReader
	{
		#region Public Interface

		/// <summary>
		/// Tries a full case-insensitive match first, then a suffix match on "." + name. The first
		/// hit in manifest order wins. "logo.png" matches "Some.Namespace.Images.logo.png". If
		/// nothing matches, an ApplicationException is thrown. The caller owns the returned stream.
		/// </summary>
		public static Stream Read( Assembly assembly, String resourceName )
		{
			if( assembly == null )
				throw new ArgumentNullException("assembly");

			if( resourceName == null )
				throw new ArgumentNullException("resourceName");

			// Compare the entire string Manifest Resource Name as well as the
			// filename at the end.  This is done since Vsual Studio may change
			// the sub path in which to the files while a project moves
			// gradually from debug to release and the client may opt not to
			// specify the full manifest (e.g. for developer unit testing or
			// even for a known case (e.g. for .NET compatible resource
			// extension .resx).
			String[] names = assembly.GetManifestResourceNames();
			foreach( String rsc in names )
			{
				if( rsc.ToLower().Equals( resourceName.ToLower() ) )
				{
					return assembly.GetManifestResourceStream(rsc);
				}
			}

			// Second try with a more relative comparison. Perform case
			// insensitive comparison to avoid incompatibilities in future
			// versions
			String filename = ( "." + resourceName.ToLower() );
			foreach( String rsc in names )
			{
				if( rsc.ToLower().EndsWith( filename ) )
				{
					return assembly.GetManifestResourceStream(rsc);
				}
			}

			throw new ApplicationException(
				  "Unable to load resource \""
				+ resourceName
				+ "\" from the \""
				+ assembly.FullName
				+ "\" assembly.  Either the resource is not there or the resource could not be loaded."
			);
		}

		/// <summary>
		/// The stream is not closed here. Image.FromStream needs it open for the life of the image.
		/// </summary>
		public static Image ReadImage( Assembly assembly, String imageName )
		{
			return Image.FromStream(SolvitraResourceReader.Read( assembly, imageName ));
		}

		public static Icon ReadIcon( Assembly assembly, String imageName )
		{
			using( Stream stream = SolvitraResourceReader.Read( assembly, imageName ) )
			{
				return new Icon( stream );
			}
		}

		#endregion
	}
}
