/*
 * Builds a display name by joining its component names in the order they were appended, and
 * re-raises any component's change notification with itself as the argument. Components are shared
 * by reference count: this object's own count starts at 1, and when it falls to 0 it detaches from
 * every component and decrements each one. Each component is kept both in the private list used to
 * build names and in the base composite through Add, and release undoes both.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Collections;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Utility
{
    [Serializable]
    public class CompoundErgonomicName : CompositeStatus, ErgonomicName, IDeserializationCallback
    {
        public
        CompoundErgonomicName()
        {
        }
        
        protected
        CompoundErgonomicName( int forcedRefCount )
        {
        }

        public CompoundErgonomicName
        Append( string literal )
        {
            // Uses the same text for both forms, so Append("x") adds a component whose ShortName
            // and LongName are both "x".
            return Append( literal, literal );
        }

        public CompoundErgonomicName
        Append( string shortLiteral, string longLiteral )
        {
            Param.NotNull( shortLiteral );
            Param.NotNull( longLiteral );

            // The component is created here, so its count is left as created;
            // Append(ErgonomicName) instead increments a name the caller supplied.
            SimpleErgonomicName n = new SimpleErgonomicName( shortLiteral, longLiteral );
            n.ErgonomicNameChanged += new ErgonomicNameChanged( OnErgonomicNameChange );
            myComponents.Add( n );
            
            this.Add( n );
            return this;
        }
        
        protected override void
        OnDeserializationImpl()
        {
            base.OnDeserializationImpl();
            // Repeats for each restored component what Append does, raising its count and
            // subscribing to its change event, so a later release balances each one.
            foreach( ErgonomicName n in myComponents )
            {
                n.IncrementRefCount();
                n.ErgonomicNameChanged += new ErgonomicNameChanged( OnErgonomicNameChange );
            }
        }
        
        public CompoundErgonomicName
        Append( ErgonomicName x )
        {
            Param.NotNull( x );
            x.IncrementRefCount();
            x.ErgonomicNameChanged += new ErgonomicNameChanged( OnErgonomicNameChange );
            myComponents.Add( x );

            this.Add( x );
            
            return this;
        }

        [NonSerializedEventAttribute]
        public event ErgonomicNameChanged ErgonomicNameChanged;

        private void
        OnErgonomicNameChange( ErgonomicName n )
        {
            if( ErgonomicNameChanged != null )
            {
                ErgonomicNameChanged( this );
            }
        }

        public string ShortName
        {
            get
            {
                StringBuilder sb = new StringBuilder( 64 );
                Object[] os = myComponents.ToArray();
                // Example: components with short names "Ab" and "C" give "AbC"; LongName joins the
                // long names the same way, with no separator.
                for( int i = 0; i < os.Length; i++ )
                {
                    ErgonomicName n = (ErgonomicName) os[i];
                    sb.Append( n.ShortName );
                }
                return sb.ToString();
            }
        }

        public string LongName
        {
            get
            {
                StringBuilder sb = new StringBuilder( 512 );
                Object[] os = myComponents.ToArray();
                for( int i = 0; i < os.Length; i++ )
                {
                    ErgonomicName n = (ErgonomicName) os[i];
                    sb.Append( n.LongName );
                }
                return sb.ToString();
            }
        }

        public void IncrementRefCount()
        {
            myRefCount++;
        }
        
        public void DecrementRefCount()
        {
            myRefCount--;
            if( myRefCount == 0 )
            {
                dispose();
            }
        }
        
        protected void dispose()
        {
            // Works from an array copy of the component list, then drops the list so no component
            // is reachable through this name afterwards.
            Object[] os = myComponents.ToArray();
            for( int i = 0;i < os.Length;i++ )
            {
                ErgonomicName n = (ErgonomicName) os[i];
                this.Remove( n );
                // A new delegate over the same target and method compares equal to the one added,
                // so this removes the earlier subscription.
                n.ErgonomicNameChanged -= new ErgonomicNameChanged( OnErgonomicNameChange );
                n.DecrementRefCount();
            }
            myComponents = null;
        }

        public int RefCount
        {
            get { return GetRefCount(); }
        }

        public int GetRefCount()
        {
            return myRefCount;
        }

        public bool IsSnapshot
        {
            // Always reports false; assignments are ignored.
            get { return false; }
            set { }
        }

        public void Refresh()
        {
        }

        [NonSerialized]
        int myRefCount = 1;

        ArrayList myComponents = new ArrayList();
    }
}
