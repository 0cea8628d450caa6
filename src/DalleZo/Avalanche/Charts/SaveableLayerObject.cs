/*
 * Wraps a LayerObject so it can be saved to and loaded from XML without knowing its concrete type.
 * Save writes a LayerObject element whose Type attribute holds the wrapped object's
 * assembly-qualified name, then lets the object write itself inside it. The reading constructor
 * resolves that name and checks it is a LayerObject. It then creates the object by reflection,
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
    
    public class SaveableLayerObject : Saveable {
        public readonly LayerObject Obj;

        public SaveableLayerObject(LayerObject obj) {
            Param.NotNull(obj);
            this.Obj = obj;
        }

        public SaveableLayerObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects, ObjectPathManager pathManager) {
            using (XmlReadBlock block = new XmlReadBlock(reader, "LayerObject")) {
                string typeName = block.GetAttribute("Type");
                // Type.GetType gives null for a name it cannot resolve; Param.Check rejects that
                // as well as types that are not LayerObjects.
                Type type = Type.GetType(typeName);
                Param.Check(type != null && typeof(LayerObject).IsAssignableFrom(type));
                // GenerationSettingLayerObject declares this six-parameter form, so it is created
                // through this branch.
                ConstructorInfo constructor = type.GetConstructor(new Type[] {typeof(RenderingContext), typeof(Kit), typeof(TimeSeriesProperties), typeof(XmlReader), typeof(IdToObjectMap), typeof(ObjectPathManager)});
                if (constructor != null) {
                    this.Obj = (LayerObject)constructor.Invoke(new object[] {renderingContext, kit, timeSeriesProperties, reader, sharedObjects, pathManager});
                } else {
                    ConstructorInfo fallbackConstructor = type.GetConstructor(new Type[] {typeof(RenderingContext), typeof(Kit), typeof(TimeSeriesProperties), typeof(XmlReader), typeof(IdToObjectMap)});
                    this.Obj = (LayerObject)fallbackConstructor.Invoke(new object[] {renderingContext, kit, timeSeriesProperties, reader, sharedObjects});
                }
            }
        }

        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager) {
            using (XmlWriteBlock block = new XmlWriteBlock(writer, "LayerObject")) {
                // Assembly-qualified, so Type.GetType can find the type on load even outside this
                // assembly.
                writer.WriteAttributeString("Type", this.Obj.GetType().AssemblyQualifiedName);
                this.Obj.Save(writer, sharedObjects, pathManager);
            }
        }
    }
}
