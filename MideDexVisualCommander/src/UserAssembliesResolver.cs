/*
 * Lets code load assemblies from user-supplied paths. From construction until Close, it handles
 * the AppDomain's AssemblyResolve event and loads the first listed file whose name matches the
 * requested assembly's simple name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MideDex.VisualCommander {
    class UserAssembliesResolver {
        List<string> assemblies;

        public UserAssembliesResolver() {
            assemblies = new List<string>();
            AppDomain.CurrentDomain.AssemblyResolve += OnResolve;
        }

        public void Close() {
            AppDomain.CurrentDomain.AssemblyResolve -= OnResolve;
        }

        public void AddRange( List<string> paths ) {
            foreach ( var p in paths ) {
                // Only rooted paths ending in .dll, in any letter case, are kept. Other paths are
                // dropped silently, and a path added twice is stored twice.
                if ( IsAbsolutePath( p ) )
                    assemblies.Add( p );
            }
        }

        public void RemoveRange( List<string> paths ) {
            foreach ( var p in paths ) {
                // List.Remove drops only the first matching entry.
                if ( IsAbsolutePath( p ) )
                    assemblies.Remove( p );
            }
        }

        bool IsAbsolutePath( string path ) {
            try {
                return Path.IsPathRooted( path ) && string.Equals( Path.GetExtension( path ), ".dll", StringComparison.CurrentCultureIgnoreCase );
            } catch {
            }
            return false;
        }

        Assembly OnResolve( object sender, ResolveEventArgs args ) {
            try {
                foreach ( var file in assemblies ) {
                    var name = Path.GetFileNameWithoutExtension( file );
                    // Matching the name plus a comma means Foo.dll matches a request for "Foo,
                    // Version=..." but not one for "FooBar, Version=...".
                    if ( args.Name.StartsWith( name + ",", StringComparison.CurrentCultureIgnoreCase ) )
                        return Assembly.LoadFrom( file );
                }
            } catch ( Exception e ) {
                ExceptionHandler.UnhandledException( e );
            }
            return null;
        }
    }
}
