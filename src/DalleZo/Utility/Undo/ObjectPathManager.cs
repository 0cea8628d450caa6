/*
 * Maps DomObjects to ObjectPaths and back, relative to the registered top objects. GetObjectPath
 * searches breadth-first from all top objects at once, one level at a time through each
 * container's named sub-objects. It marks visited objects in a Hashtable, so shared or cyclic
 * references are expanded only once. The first match gives a path with the fewest steps, rebuilt
 * by following the parent links of the search nodes. Resolve goes the other way: it follows the
 * names from a top object and wakes suspended objects and resets idle counts on each object it
 * passes. Top objects are addressed by list index, so their order must stay stable for stored
 * paths to resolve.
 */
using System;
using System.Collections;

namespace DalleZo.Utility.Undo
{
	public class ObjectPathManager
	{
		/// <summary>
		/// Registration order gives each top object the index stored in ObjectPath.TopObject.
		/// </summary>
		private ArrayList myTopObjects = new ArrayList();

		public void AddTopObject( DomObject o )
		{
			myTopObjects.Add( o );
		}

		private ObjectPath GetObjectPath( DomObject o, bool throwIfNotFound )
		{
			// Null maps to the shared NullPath, which Resolve turns back into null.
			if ( o == null )
				return ObjectPath.NullPath;

			ArrayList startingNodes = new ArrayList();
			Hashtable objectRegistry = new Hashtable();
			
			// A top object that is itself the target gets an empty element list. Otherwise each
			// top object becomes a search root and is marked visited, so sub-objects that point
			// back to it are not expanded again.
			foreach ( DomObject s in myTopObjects )
			{
				if ( s == o )
				{
					ObjectPath p = new ObjectPath();
					p.TopObject = myTopObjects.IndexOf( o );
					return p;
				}
				else
				{
					startingNodes.Add( new ObjectSearchNode( null, "", s ) );
					TouchObject( objectRegistry, s );
				}
			}

			ObjectSearchNode node = FindObject( objectRegistry, startingNodes, o );
			// The public GetObjectPath asks for a throw here, and IsObjectReachable asks for a
			// null result.
			if ( node == null )
			{
				if ( throwIfNotFound )
					throw new ApplicationException( "Object " + o + " not reachable." );
				else
					return null;
			}

			ObjectPath path = new ObjectPath();
			// Only root nodes have no parent, so the loop stops on a top object; inserting at the
			// front gives names from root to target, e.g. top 0, then "a", then "b" gives "0/a/b".
			while ( node.Parent != null )
			{
				path.PathElements.Insert( 0, node.PathFromParent );
				node = node.Parent;
			}

			path.TopObject = myTopObjects.IndexOf( node.TheObject );

			return path;
		}

		public ObjectPath GetObjectPath( DomObject o )
		{
			return GetObjectPath( o, true );
		}

		/// <summary>
		/// Returns false when the object isn't reachable
		/// </summary>
		public bool IsObjectReachable( DomObject o )
		{
			return GetObjectPath( o, false ) != null;
		}

		public DomObject Resolve( ObjectPath path )
		{
			if ( path == ObjectPath.NullPath )
				return null;

			// An index outside the registered list makes the ArrayList indexer throw.
			DomObject o = (DomObject)myTopObjects[path.TopObject];
			// Each object on the route, the top one included, is woken and has its idle count
			// reset before its sub-objects are listed.
			if ( o is SuspendableDomObject && ((SuspendableDomObject)o).Suspended )
				((SuspendableDomObject)o).WakeUp();
			if ( o is IdleTimeCountingObject )
				((IdleTimeCountingObject)o).ResetIdleCount();


			foreach ( string name in path.PathElements )
			{
				SimpleDomObjectCollection subs = GetSubObjects( o );
				// An unknown name gives null, and null has no sub-objects, so a name missing at
				// any step makes Resolve return null and not throw.
				DomObject subObject = subs[name];
				o = subObject;
				if ( o is SuspendableDomObject && ((SuspendableDomObject)o).Suspended )
					((SuspendableDomObject)o).WakeUp();
				if ( o is IdleTimeCountingObject )
					((IdleTimeCountingObject)o).ResetIdleCount();
			}

			return o;
		}

		/// <summary>
		/// One search step: the object reached, the name used from its parent, and the parent node,
		/// so a found node carries its whole route back to a top object.
		/// </summary>
		class ObjectSearchNode
		{
			public readonly ObjectSearchNode Parent;
			public readonly string PathFromParent;
			public readonly DomObject    TheObject;

			public ObjectSearchNode( ObjectSearchNode parent,
									 string			  pathFromParent,
									 DomObject		  theObject )
			{
				Parent = parent;
				PathFromParent = pathFromParent;
				TheObject = theObject;
			}
		}

		/// <summary>
		/// Expands one level of the breadth-first search: lists each node's sub-objects, skips
		/// visited ones, returns at once on the target, and otherwise marks and queues them. It
		/// then recurses on the next level, and returns null once a level adds no new objects.
		/// </summary>
		private ObjectSearchNode FindObject( Hashtable objectRegistry, ArrayList nodes, DomObject o )
		{
			ArrayList nextLevelNodes = new ArrayList();

			foreach ( ObjectSearchNode node in nodes )
			{
				SimpleDomObjectCollection nextLevelObjects = GetSubObjects( node.TheObject );

				IDictionaryEnumerator ie = nextLevelObjects.GetEnumerator();
				while ( ie.MoveNext() )
				{
					DomObject nextLevelObject = (DomObject)ie.Value;
					string	 pathToNextLevel = (string)ie.Key;

					// The visited check stops cycles from looping, and an object reachable by two
					// routes is recorded only under the first one found.
					if ( ObjectTouched( objectRegistry, nextLevelObject ) )
						continue;
					
					ObjectSearchNode nextLevelNode = new ObjectSearchNode( node,
						                                                   pathToNextLevel,
																		   nextLevelObject );

					if ( nextLevelObject == o )
					{
						return nextLevelNode;
					}
					else
					{
						TouchObject( objectRegistry, nextLevelObject );
						nextLevelNodes.Add( nextLevelNode );
					}
				}
			}

			if ( nextLevelNodes.Count == 0 )
				return null;
			else
				return FindObject( objectRegistry, nextLevelNodes, o );
		}

		/// <summary>
		/// Objects that are not containers are leaves and yield an empty collection.
		/// </summary>
		private SimpleDomObjectCollection GetSubObjects( DomObject o )
		{
			SimpleDomObjectCollection subObjects = new SimpleDomObjectCollection();
			
			if ( o is DomObjectContainer )
			{
				DomObjectContainer co = (DomObjectContainer)o;
				co.GetDomSubObjects( subObjects );
			}

			return subObjects;
		}

		private static bool ObjectTouched( Hashtable objectRegistry, Object o )
		{
			// The registry stores each object as its own value, and Hashtable returns null for an
			// absent key, so a non-null result means visited.
			return objectRegistry[o] != null;
		}

		private static void TouchObject( Hashtable objectRegistry, Object o )
		{
			// Hashtable.Add throws on a duplicate key, so the same object registered twice as a
			// top object makes the search throw.
			objectRegistry.Add( o, o );
		}
	}
}
