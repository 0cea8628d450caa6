/*
 * Finds plug-in template types in the local assemblies and builds one instance of each form, chart
 * tool and record analytics template. It also tracks which form templates are active, disabled or
 * absent, along with their saved data. RCEnumerate lists the candidate types as reflection-cache
 * items. InitLists reads items back from the reflection cache, creates the templates, drops those
 * disabled beforehand, sorts by OrderAttribute and registers form templates with the pop-up menu
 * manager. Form template data moves through HierarchicalXmlFormatter blocks keyed by moniker;
 * blocks with no active template are held in the parallel missing lists so SaveTemplatesData
 * writes them back and EnableFormTemplate can apply them.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.ReflectionCache;
using DalleZo.Utility.Serialization;

#endregion

#region Namespace DalleZo.Avalanche.PlugIn

namespace DalleZo.Avalanche.PlugIn
{
    /// <summary>
    /// Changes to the active sets build new arrays rather than editing them in place, so an array
    /// already returned by FormTemplates or MenuGenerators keeps its old contents.
    /// </summary>
    public class PlugInManager: IDisposable, IReflectionCacheUser
    {
        /// <summary>
        /// Set only at the end of InitLists; until then DisableFormTemplate just records monikers
        /// for InitLists to apply.
        /// </summary>
        private bool myisInitPerformed = false;
        private static PlugInManager instance = null;
        private FormTemplate[] myFormTemplates;
        private MenuGenerator[] myMenuGenerators;
        private ChartToolTemplate[] myChartToolTemplates = null;
        /// <summary>
        /// Parallel to myMissingTemplates: entry i is the moniker of the formatter block at index
        /// i, and every add or remove touches both lists at the same index.
        /// </summary>
        private ArrayList myMissingMonikers = new ArrayList();
        private ArrayList myMissingTemplates = new ArrayList();
        /// <summary>
        /// May be filled before InitLists runs, which then matches these monikers against the
        /// created form templates.
        /// </summary>
        private StringCollection myDisabledTemplateMonikers = new StringCollection();
        /// <summary>
        /// Disabled template instances, kept so EnableFormTemplate can restore the same objects
        /// without creating new ones.
        /// </summary>
        private ArrayList myDisabledTemplates = new ArrayList();
        /// <summary>
        /// First IUrlOpenerFormTemplate in sorted form template order, set by InitLists and not
        /// updated by disabling or enabling.
        /// </summary>
        private IUrlOpenerFormTemplate myInternalUrlOpenerTemplate = null;

        public void InitLists()
        {
            // Any item whose CreateType returns null is skipped below; with no types at all every
            // array built later has zero length.
            RCItemInfo[] rcItems = DalleZo.Utility.ReflectionCache.ReflectionCache.Instance.GetRCItems( this );

            ArrayList formTemplates = new ArrayList();
            ArrayList chartToolTemplates = new ArrayList();
            ArrayList recordAnalyticsTemplates = new ArrayList();
            ArrayList menuGenerators = new ArrayList();
            Type[] type_list;
            ArrayList temp = new ArrayList();

            // create list of Type
            for( int i = 0; i < rcItems.Length; i++ )
            {
                Type type = rcItems[ i ].CreateType();
                if( type != null )
                    temp.Add( type );
            }
            type_list = (Type[])temp.ToArray( typeof( Type ) );
            if( type_list.Length > 0 )
            {
                findTemplates( typeof( FormTemplate ), type_list, formTemplates );
                findTemplates( typeof( ChartToolTemplate ), type_list, chartToolTemplates );
                findTemplates( typeof( RecordAnalyticsTemplate ), type_list, recordAnalyticsTemplates );
            }

            if( myDisabledTemplateMonikers.Count > 0 )
            {
                foreach( String moniker in myDisabledTemplateMonikers )
                {
                    // The break right after Remove is required, because continuing to enumerate an
                    // ArrayList after changing it throws InvalidOperationException; only the first
                    // template with the moniker is disabled.
                    foreach( FormTemplate template in formTemplates )
                    {
                        if( template.Moniker == moniker )
                        {
                            myDisabledTemplates.Add( template );
                            formTemplates.Remove( template );
                            break;
                        }
                    }
                }
            }

            myFormTemplates = (FormTemplate[])formTemplates.ToArray( typeof( FormTemplate ) );
            myChartToolTemplates = (ChartToolTemplate[])chartToolTemplates.ToArray( typeof( ChartToolTemplate ) );
            // Record analytics templates are handed over unsorted and are not kept here.
            RecordAnalyticsManager.Instance.AddTemplateInstances( recordAnalyticsTemplates );

            // Sort the templates by level
            int j = 0;
            int[] OrderLevel = new int[ myChartToolTemplates.Length ];
            foreach(ChartToolTemplate t in myChartToolTemplates)
            {
                // GetValue(0) throws IndexOutOfRangeException when the attribute is absent, so
                // every chart tool template type must carry OrderAttribute itself, since inherited
                // attributes are not searched.
                OrderLevel[j++] = ((OrderAttribute)t.GetType().GetCustomAttributes(typeof(OrderAttribute), false).GetValue(0)).Level;
            }
            // Sorts the templates by their keys; Array.Sort is not stable, so templates with equal
            // levels may come out in any order.
            Array.Sort(OrderLevel, myChartToolTemplates);

            j = 0;
            int[] OrderLevel2 = new int[ myFormTemplates.Length ];
            foreach( FormTemplate t in myFormTemplates )
            {
                Type type = t.GetType();
                object[] attributes = type.GetCustomAttributes( typeof( OrderAttribute ), false );

                if( attributes.Length > 0 )
                {
                    OrderAttribute order = (OrderAttribute)(attributes [0]);
                    // The key orders by Level, then SubLevel: Level 2 with SubLevel 5 gives 205,
                    // after 199 and before 300, as long as SubLevel stays within 0 to 99. A type
                    // without the attribute keeps key 0 and sorts ahead of level 1 and above.
                    OrderLevel2[ j ] = order.Level * 100 + order.SubLevel;
                }

                j++;
            }
            Array.Sort( OrderLevel2, myFormTemplates );

            // Disabled templates were removed above, so they are never registered with the pop-up
            // menu manager or listed as menu generators.
            foreach( FormTemplate template in myFormTemplates )
            {
                PopUpMenuManager.Instance.AddTemplate( template );
                if ( template is MenuGenerator )
                    menuGenerators.Add( template as MenuGenerator );
            }
            foreach( FormTemplate template in myFormTemplates )
            {
                if( template is IUrlOpenerFormTemplate )
                {
                    myInternalUrlOpenerTemplate = template as IUrlOpenerFormTemplate;
                    break;
                }
            }
            myMenuGenerators = (MenuGenerator[])menuGenerators.ToArray( typeof( MenuGenerator ) );

            myisInitPerformed = true;
        }

        public string RCClassName
        {
            get { return "PlugInManager"; }
        }

        /// <summary>
        /// Before InitLists the moniker is only recorded, even if no template has it. After
        /// InitLists only an active template is disabled; an unknown or already disabled moniker
        /// does nothing.
        /// </summary>
        public void DisableFormTemplate( string moniker ) {
            if( !myisInitPerformed )
            {
                myDisabledTemplateMonikers.Add( moniker );
                return;
            }

            FormTemplate template = FindFormTemplate( moniker );
            if( template != null && !myDisabledTemplates.Contains( template ) )
            {
                myDisabledTemplateMonikers.Add( moniker );
                myDisabledTemplates.Add( template );

                // remove this template from the list of active
                FormTemplate[] formTemplates = new FormTemplate[ myFormTemplates.Length - 1 ];
                int j = 0;
                for( int i = 0; i < myFormTemplates.Length; i++ )
                {
                    if( myFormTemplates[ i ] != template )
                    {
                        formTemplates[ j++ ] = myFormTemplates[ i ];
                    }
                }
                myFormTemplates = formTemplates;

                // The template's data is kept with the blocks of absent templates, so that a save
                // still writes it while the template is disabled.
                HierarchicalXmlFormatter data = new HierarchicalXmlFormatter();
                data.BeginWrite( "Template" );
                data.Serialize( template.Moniker, "Moniker" );
                // The data is captured as it stands at disable time, and this block is what later
                // saves write for the template.
                template.SerializeTemplateData( data, data.WriteStream );
                data.EndWrite();
                myMissingMonikers.Add( template.Moniker );
                myMissingTemplates.Add( data );

                PopUpMenuManager.Instance.RemoveTemplate( template );

                // A template that is also a menu generator leaves that array too, which likewise
                // shrinks by exactly one.
                if( template is MenuGenerator )
                {
                    j = 0;
                    MenuGenerator[] menuGenerators = new MenuGenerator[ myMenuGenerators.Length - 1 ];
                    for( int i = 0; i < myMenuGenerators.Length; i++ )
                    {
                        if( myMenuGenerators[ i ] != template )
                        {
                            menuGenerators[ j++ ] = myMenuGenerators[ i ];
                        }
                    }
                    myMenuGenerators = menuGenerators;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the moniker is recorded as disabled. A moniker recorded before
        /// InitLists that matched no template passes this check but finds no instance below, so
        /// nothing changes.
        /// </summary>
        public void EnableFormTemplate( string moniker ) {
            if( !myDisabledTemplateMonikers.Contains( moniker ) )
                return;

            FormTemplate template = null;
            for( int i = 0; i < myDisabledTemplates.Count; i++ )
            {
                if( ( (FormTemplate)myDisabledTemplates[ i ] ).Moniker == moniker )
                {
                    template = (FormTemplate)myDisabledTemplates[ i ];
                    break;
                }
            }

            if( template != null )
            {
                myDisabledTemplateMonikers.Remove( moniker );
                myDisabledTemplates.Remove( template );

                // add this template to the list of active
                FormTemplate[] formTemplates = new FormTemplate[ myFormTemplates.Length + 1 ];
                for( int i = 0; i < myFormTemplates.Length; i++ )
                {
                    formTemplates[ i ] = myFormTemplates[ i ];
                }
                formTemplates[ formTemplates.Length - 1 ] = template;
                myFormTemplates = formTemplates;

                // Data kept for the template while it was disabled is read into it now and no
                // longer kept apart, so that a save writes the template's block only once.
                int missing = myMissingMonikers.IndexOf( moniker );
                if( missing >= 0 )
                {
                    HierarchicalXmlFormatter data = (HierarchicalXmlFormatter)myMissingTemplates[ missing ];
                    data.BeginRead();
                    // Consumes the Moniker value written ahead of the template data, leaving the
                    // template to read only its own data.
                    data.Deserialize();
                    template.DeserializeTemplateData( data, data.ReadStream );
                    data.EndRead();
                    myMissingMonikers.RemoveAt( missing );
                    myMissingTemplates.RemoveAt( missing );
                }

                // Matches the RemoveTemplate call made when the template was disabled.
                PopUpMenuManager.Instance.AddTemplate( template );

                if( template is MenuGenerator )
                {
                    MenuGenerator[] menuGenerators = new MenuGenerator[ myMenuGenerators.Length + 1 ];
                    for( int i = 0; i < myMenuGenerators.Length; i++ )
                    {
                        menuGenerators[ i ] = myMenuGenerators[ i ];
                    }
                    menuGenerators[ menuGenerators.Length - 1 ] = (MenuGenerator)template;
                    myMenuGenerators = menuGenerators;
                }
            }
        }

        public bool IsInitPerformed
        {
            get { return myisInitPerformed; }
        }

        /// <summary>
        /// Adds each type that derives from baseClass, directly or indirectly, and is not in
        /// resTypes yet; baseClass itself is never added.
        /// </summary>
        private void findSubclasses( Type baseClass, Type[] types, ArrayList resTypes )
        {
            foreach( Type type in types )
            {
                if( type.IsSubclassOf( baseClass ) && !resTypes.Contains( type ) )
                {
                    resTypes.Add( type );
                }
            }
        }

        /// <summary>
        /// Builds one cache item per exported subclass of the three template bases across the local
        /// assemblies. A type found under more than one base is listed once, and only public types
        /// are seen.
        /// </summary>
        public RCItemInfo[] RCEnumerate()
        {
            string path = Path.GetDirectoryName( GetType().Assembly.Location );
            DirectoryInfo di = new DirectoryInfo( path );

            ArrayList subclasses = new ArrayList();

            Assembly[] localAssemblies = DalleZo.Utility.ReflectionCache.ReflectionCache.Instance.GetLocalAssemblies();
            foreach( Assembly a in localAssemblies )
            {
                Type[] types = a.GetExportedTypes();
                if( types != null )
                {
                    findSubclasses( typeof( FormTemplate ), types, subclasses );
                    findSubclasses( typeof( ChartToolTemplate ), types, subclasses );
                    findSubclasses( typeof( RecordAnalyticsTemplate ), types, subclasses );
                }
            }

            RCItemInfo[] result = new RCItemInfo[ subclasses.Count ];
            for( int i = 0; i < subclasses.Count; i++ )
            {
                result[ i ] = new RCItemInfo( (Type)subclasses[ i ] );
            }

            return result;
        }

        /// <summary>
        /// Created on first access; after Destroy the next access builds a new, uninitialised
        /// instance that needs InitLists again.
        /// </summary>
        public static PlugInManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new PlugInManager();
                return instance;
            }
        }

        /// <summary>
        /// Disposes the current instance, if any, and clears the reference so the next Instance
        /// call starts over.
        /// </summary>
        public static void Destroy()
        {
            if (instance != null)
                instance.Dispose();
            instance = null;
        }

        public FormTemplate[] FormTemplates
        {
            get
            {
                return myFormTemplates;
            }
        }

        /// <summary>
        /// Searches active templates only, so disabled ones are not found; it needs InitLists to
        /// have run and a non-null moniker, since Equals is called on it.
        /// </summary>
        public FormTemplate FindFormTemplate(String moniker)
        {
            for (int i = 0; i < myFormTemplates.Length; ++i)
                if (moniker.Equals(myFormTemplates[i].Moniker))
                    return myFormTemplates[i];
            return null;
        }

        public ChartToolTemplate[] ChartToolTemplates
        {
            get { return myChartToolTemplates; }
        }

        /// <summary>
        /// Returns the first chart tool in sorted order whose Name equals name; name must not be
        /// null.
        /// </summary>
        public ChartToolTemplate FindChartToolTemplate(String name)
        {
            foreach (ChartToolTemplate t in myChartToolTemplates)
                if (name.Equals(t.Name))
                    return t;
            return null;
        }

        /// <summary>
        /// Builds a new filtered array on every access, keeping the sorted chart tool order.
        /// </summary>
        public AnnotationToolTemplate[] AnnotationToolTemplates
        {
            get
            {
                ArrayList resTmpls = new ArrayList();
                foreach (ChartToolTemplate tmpl in myChartToolTemplates)
                 if (tmpl is AnnotationToolTemplate)
                        resTmpls.Add(tmpl);
                return (AnnotationToolTemplate[]) resTmpls.ToArray(typeof (AnnotationToolTemplate));
            }
        }

        public StretchedChartCompatibleChartToolTemplate[] StretchedChartCompatibleChartToolTemplates
        {
            get
            {
                ArrayList resTmpls = new ArrayList();
                foreach (ChartToolTemplate tmpl in myChartToolTemplates)
                 if (tmpl is StretchedChartCompatibleChartToolTemplate)
                        resTmpls.Add(tmpl);
                return (StretchedChartCompatibleChartToolTemplate[])resTmpls.ToArray(typeof(StretchedChartCompatibleChartToolTemplate));
            }
        }

        /// <summary>
        /// Maps names to types; lookups match by substring rather than by equal key.
        /// </summary>
        public sealed class TypeCatalogue
        {
            private Hashtable myNameToTypeMappings = new Hashtable();

            internal TypeCatalogue() {}

            /// <summary>
            /// Returns the type of the first key found anywhere inside name. Hashtable key order is
            /// unspecified, so with keys Line and TrendLine, Get("TrendLineTool") may return either
            /// type; returns null when no key matches.
            /// </summary>
            public Type Get(string name)
            {
                foreach (string idx in myNameToTypeMappings.Keys)
                    if (name.IndexOf(idx) != -1)
                        return myNameToTypeMappings[idx] as Type;
                return null;
            }

            /// <summary>
            /// A repeated name replaces the earlier type.
            /// </summary>
            public void Put(String name, Type type)
            {
                myNameToTypeMappings[name] = type;
            }
        }

        /// <summary>
        /// Keys are short type names, so two object types with the same Name in different
        /// namespaces leave only the later one.
        /// </summary>
        public TypeCatalogue GetAnnotationToolsTypeCatalogue()
        {
            TypeCatalogue res = new TypeCatalogue();
            foreach (AnnotationToolTemplate tmpl in AnnotationToolTemplates)
            {
                Type type = tmpl.GetObjectType();
                res.Put(type.Name, type);
            }
            return res;
        }

        /// <summary>
        /// Common names of annotation tools that are data info providers, each listed once, in
        /// chart tool order.
        /// </summary>
        public String[] AnnotationToolsCommonNames
        {
            get
            {
                ArrayList resNames = new ArrayList();
                foreach (ChartToolTemplate t in myChartToolTemplates)
                {
                    if (t is AnnotationToolTemplate)
                    {
                        AnnotationToolTemplate tmpl = (AnnotationToolTemplate) t;
                        string commName = tmpl.GetCommonName();
                        if (tmpl.IsDataInfoProvider() && !resNames.Contains(commName))
                            resNames.Add(commName);
                    }
                }
                return (String[]) resNames.ToArray(typeof(String));
            }
        }

        /// <summary>
        /// Returns the object type of the first annotation tool in sorted order with this common
        /// name, or null when none matches.
        /// </summary>
        public Type GetAnnotationObjectTypeFromCommonName(String commonName)
        {
            foreach (ChartToolTemplate t in myChartToolTemplates)
            {
                if (t is AnnotationToolTemplate)
                {
                    AnnotationToolTemplate tmpl = (AnnotationToolTemplate) t;
                    string commName = tmpl.GetCommonName();
                    Type type = tmpl.GetObjectType();
                    if (commonName == commName)
                        return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Inverse of the lookup above: the common name of the first annotation tool whose object
        /// type equals type, or null.
        /// </summary>
        public String GetAnnotationCommonNameFromObjectType(Type type)
        {
            foreach (ChartToolTemplate t in myChartToolTemplates)
            {
                if (t is AnnotationToolTemplate)
                {
                    AnnotationToolTemplate tmpl = (AnnotationToolTemplate) t;
                    string commName = tmpl.GetCommonName();
                    Type currType = tmpl.GetObjectType();
                    if (type == currType)
                        return commName;
                }
            }
            return null;
        }

        public MenuGenerator[] MenuGenerators
        {
            get { return myMenuGenerators; }
        }

        /// <summary>
        /// Disposes the active form and chart templates, clears both arrays and then shuts down
        /// RecordAnalyticsManager.
        /// </summary>
        public void Dispose()
        {
            if (myFormTemplates != null)
            {
                for (int i = 0; i < myFormTemplates.Length; ++i)
                    if (myFormTemplates[i] != null)
                        myFormTemplates[i].Dispose();
                myFormTemplates = null;
            }
            if (myChartToolTemplates != null)
            {
                for (int i = 0; i < myChartToolTemplates.Length; ++i)
                   if (myChartToolTemplates[i] != null)
                       myChartToolTemplates[i].Dispose();
                myChartToolTemplates = null;
            }

            RecordAnalyticsManager.Shutdown();
        }

        /// <summary>
        /// Writes a Count of active plus held blocks, then one Template block per active template
        /// with its moniker ahead of its data, then each held block. For example, 5 active and 2
        /// held blocks give Count 7. The inner formatter goes to the stream before the record
        /// analytics data, and readers must follow that order.
        /// </summary>
        public void SaveTemplatesData(IFormatter formatter, Stream stream)
        {
            HierarchicalXmlFormatter innerFmt = new HierarchicalXmlFormatter();
            innerFmt.BeginWrite("FormTemplates");
            innerFmt.DefaultItemName = "Data";
            innerFmt.Serialize(myFormTemplates.Length + myMissingMonikers.Count, "Count");
            for (int i = 0; i < myFormTemplates.Length; ++i)
            {
                innerFmt.BeginWriteBlock("Template");
                innerFmt.Serialize(myFormTemplates[i].Moniker, "Moniker");
                myFormTemplates[i].SerializeTemplateData(innerFmt, innerFmt.WriteStream);
                innerFmt.EndWriteBlock();
            }
            for (int i = 0; i < myMissingMonikers.Count; ++i)
                innerFmt.Serialize(myMissingTemplates[i]);
            innerFmt.EndWrite();

            formatter.Serialize(stream, innerFmt);

            // Save record analytics
            RecordAnalyticsManager.Instance.SaveTemplatesData(formatter, stream);
        }

        /// <summary>
        /// Reads only the form template formatter written first by SaveTemplatesData; the record
        /// analytics data after it is left in the stream.
        /// </summary>
        public HierarchicalXmlFormatter LoadTemplatesData(IFormatter formatter, Stream stream)
        {
            return (HierarchicalXmlFormatter)formatter.Deserialize(stream);
        }

        /// <summary>
        /// Reset runs first, so held blocks from earlier loads or disables are dropped, and every
        /// active template starts from its reset state even when innerFmt is null.
        /// </summary>
        public void SetTemplatesData(HierarchicalXmlFormatter innerFmt)
        {
            ResetTemplatesData();
            if (innerFmt != null)
            {
                innerFmt.BeginRead();
                int count = (int)innerFmt.Deserialize();
                bool isAlreadyNotified = false;
                for (int i = 0; i < count; ++i)
                {
                    HierarchicalXmlFormatter innerFmt2 = (HierarchicalXmlFormatter)innerFmt.Deserialize();
                    innerFmt2.BeginRead();
                    string moniker = (string)innerFmt2.Deserialize();
                    // Data for an active template is read straight into it; otherwise the block is
                    // held so a later save writes it and EnableFormTemplate can apply it. For a
                    // repeated unknown moniker only the first block is held.
                    FormTemplate template = FindFormTemplate(moniker);
                    if (template != null)
                        template.DeserializeTemplateData(innerFmt2, innerFmt2.ReadStream);
                    else
                    {
                        if (!myMissingMonikers.Contains(moniker))
                        {
                            myMissingMonikers.Add(moniker);
                            myMissingTemplates.Add(innerFmt2);
                        }
                        else if (!isAlreadyNotified)
                            isAlreadyNotified = true;
                    }
                    innerFmt2.EndRead();
                }
                innerFmt.EndRead();
            }
        }

        /// <summary>
        /// Only active templates are reset; disabled instances keep their data.
        /// </summary>
        public void ResetTemplatesData()
        {
            myMissingMonikers.Clear();
            myMissingTemplates.Clear();
            foreach (FormTemplate tmpl in myFormTemplates)
                tmpl.ResetTemplateData();
        }

        /// <summary>
        /// Collects one instance per subclass of baseClass. A type whose public Instance field has
        /// exactly that type adds the field's static value, and any exception from reading it skips
        /// the type. Other non-abstract types are created through their public parameterless
        /// constructor, where failures propagate.
        /// </summary>
        private static void findTemplates( Type baseClass, Type[] types, ArrayList templates )
        {
            foreach( Type type in types )
            {
                if( type != null && type.IsSubclassOf( baseClass ) )
                {
                    FieldInfo field = type.GetField( "Instance" );
                    if( field != null && field.FieldType == type )
                    {
                        try
                        {
                            templates.Add( field.GetValue( null ) );
                        }
                        catch( Exception )
                        {
                        }
                    }
                    else if( !type.IsAbstract )
                    {
                        object instance = type.Assembly.CreateInstance( type.FullName );
                        templates.Add( instance );
                    }
                }
            }
        }

        /// <summary>
        /// Null when no active template implemented IUrlOpenerFormTemplate when InitLists ran.
        /// </summary>
        public IUrlOpenerFormTemplate InternalUrlOpenerTemplate
        {
            get { return myInternalUrlOpenerTemplate; }
        }
    }
}
#endregion
