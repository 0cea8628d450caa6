/*
 * Wraps a TimeScaleObject so it can be saved to and loaded from XML without knowing its concrete
 * type. Save writes a TimeScaleObject element whose Type attribute holds the wrapped object's
 * assembly-qualified name, then lets the object write itself inside it. The reading constructor
 * resolves that name and checks it is a TimeScaleObject. It then creates the object by reflection,
 * using the six-parameter reader constructor or, when that is absent, the five-parameter one
 * without the path manager.
 */
namespace DalleZo.Avalanche.Charts {
    using System;
    using System.Reflection;
    using System.Xml;
    using DalleZo.Avalanche.KitSupport;
    using DalleZo.Avalanche.TimeSeriesSuite;
    using DalleZo.Avalanche.Utility;
    using DalleZo.Utility;
    using DalleZo.Utility.Undo;
    
    public class SaveableTimeScaleObject : Saveable {
        public readonly TimeScaleObject Obj;

        public SaveableTimeScaleObject(TimeScaleObject obj) {
            Param.NotNull(obj);
            this.Obj = obj;
        }

        public SaveableTimeScaleObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects, ObjectPathManager pathManager) {
            using (XmlReadBlock block = new XmlReadBlock(reader, "TimeScaleObject")) {
                string typeName = block.GetAttribute("Type");
                // An unresolvable name gives null, which Param.Check rejects along with types that
                // are not TimeScaleObjects.
                Type type = Type.GetType(typeName);
                Param.Check(type != null && typeof(TimeScaleObject).IsAssignableFrom(type));
                // Both constructor forms are searched by exact parameter types, in this order.
                ConstructorInfo constructor = type.GetConstructor(new Type[] {typeof(RenderingContext), typeof(Kit), typeof(TimeSeriesProperties), typeof(XmlReader), typeof(IdToObjectMap), typeof(ObjectPathManager)});
                if (constructor != null) {
                    this.Obj = (TimeScaleObject)constructor.Invoke(new object[] {renderingContext, kit, timeSeriesProperties, reader, sharedObjects, pathManager});
                } else {
                    ConstructorInfo fallbackConstructor = type.GetConstructor(new Type[] {typeof(RenderingContext), typeof(Kit), typeof(TimeSeriesProperties), typeof(XmlReader), typeof(IdToObjectMap)});
                    this.Obj = (TimeScaleObject)fallbackConstructor.Invoke(new object[] {renderingContext, kit, timeSeriesProperties, reader, sharedObjects});
                }
            }
        }

        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager) {
            using (XmlWriteBlock block = new XmlWriteBlock(writer, "TimeScaleObject")) {
                // Assembly-qualified, so Type.GetType can find the type on load even outside this
                // assembly.
                writer.WriteAttributeString("Type", this.Obj.GetType().AssemblyQualifiedName);
                this.Obj.Save(writer, sharedObjects, pathManager);
            }
        }
    }
}
