/*
 * Supports study evaluation across a marshaling boundary. VectorFunctionPair is a hashtable key
 * for one directed edge between two vector functions. DataSourceAndField serializes a chart data
 * source either as an object path or as the whole object. Each serializable shim carries its
 * inputs as fields, and its Execute does the reflection work. Results go into ObjectHandle2 slots
 * rather than return values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

using DalleZo.Utility.Undo;

using DalleZo.Serialization.CleanXml;



using DalleZo.Utility;
using DalleZo.Utility.Marshaling;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    class VectorFunctionPair
    {
        /// <summary>
        /// These are stored as object, so the == in Equals compares references and never calls an
        /// overloaded operator.
        /// </summary>
        private readonly object myF1;
        private readonly object myF2;
        public VectorFunctionPair(VectorFunction f1, VectorFunction f2)
        {
            myF1 = f1;
            myF2 = f2;
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so (a,b) and (b,a) hash alike, but Equals still tells them apart
            // because it compares position by position.
            return myF1.GetHashCode() ^ myF2.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            VectorFunctionPair pair = obj as VectorFunctionPair;
            return pair != null && myF1 == pair.myF1 && myF2 == pair.myF2;
        }
    }

    [Serializable]
    class DataSourceAndField : ISerializable
    {
        public DalleZo.Avalanche.Charts.ChartDataSource DataSource;
        public string Field;

        public DataSourceAndField()
        {
        }

        /// <summary>
        /// The streaming context's Context must be an IDictionary with an ObjectPathManager under
        /// "PathManager", and GetObjectData has the same requirement.
        /// </summary>
        public DataSourceAndField(SerializationInfo info, StreamingContext context)
        {
            IDictionary table = (IDictionary)context.Context;
            ObjectPathManager myManager = (ObjectPathManager)table["PathManager"];
            try
            {
                // When GetObjectData wrote only a "DataSourceReference", this GetValue throws and
                // the catch resolves that path string through the path manager instead.
                DataSource = (ChartDataSource)info.GetValue("DataSource", typeof(ChartDataSource)); ;
            }
            catch
            {
                if (DataSource == null)
                {
                    DataSource = (ChartDataSource)myManager.Resolve(ObjectPath.Parse(info.GetString("DataSourceReference")));
                }
            }
            Field = info.GetString("Field");


        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            IDictionary table = (IDictionary)context.Context;
            ObjectPathManager myManager = (ObjectPathManager)table["PathManager"];
            // A data source the path manager can reach is written as its path string, so reading
            // resolves it back to that existing object. Any other source is serialized in full.
            if (myManager.IsObjectReachable(DataSource))
            {
                info.AddValue("DataSourceReference", myManager.GetObjectPath(DataSource).ToString());
            }
            else
            {
                info.AddValue("DataSource", DataSource);
            }
            info.AddValue("Field", Field);
        }
    }

    [Serializable]
    class MySourceLocation : SourceLocation
    {
    }

    #region Remoting classes for silverlight

    [Serializable]
    internal class MyGetPlotExpressionShim
    {
        string myPlotName;
        ObjectHandle2 myResultSlot;
        DynamicTypeIdentifier myCode;

        public MyGetPlotExpressionShim(DynamicTypeIdentifier code, string plotName, ObjectHandle2 resultSlot)
        {
            myPlotName = plotName;
            myResultSlot = resultSlot;
            myCode = code;
        }

        /// <summary>
        /// GetMethod looks up a public method by this exact name. The slot receives a handle that
        /// wraps the MethodInfo, so the slot holds a handle inside a handle, which
        /// MyCreatePlotVectorShim unwraps twice.
        /// </summary>
        public void Execute()
        {
            Type t = myCode.ExtractType();
            MethodInfo info = t.GetMethod(myPlotName);
            ObjectHandle2 handle = new ObjectHandle2(info);
            myResultSlot.SetContainedValue(handle);
        }
    }


    [Serializable]
    internal class MyDescribeEnumShim
    {
        string myEnumName; ObjectHandle2 myResultSlot;
        public MyDescribeEnumShim(string enumName, ObjectHandle2 resultSlot)
        {
            myEnumName = enumName;
            myResultSlot = resultSlot;
        }

        /// <summary>
        /// Any failure, such as an unknown name or a duplicate enum name, fills the slot with an
        /// empty array instead of throwing.
        /// </summary>
        public void Execute()
        {
            try
            {
                Type enumType = RuntimeEnumSupport.FindEnumType(myEnumName);
                string[] result = Enum.GetNames(enumType);

                ObjectHandle2 handle = new ObjectHandle2(result);
                myResultSlot.SetContainedValue(handle);
            }
            catch
            {
                myResultSlot.SetContainedValue(new ObjectHandle2(new string[0]));
            }
        }
    }


    [Serializable]
    internal class MySetInputRequirementsShim
    {
        ObjectHandle2 myVectorFunction;
        Hashtable myVisitedPairs;
        Stack myCallStack;
        public MySetInputRequirementsShim(ObjectHandle2 vectorFunction, Hashtable visitedPairs, Stack callStack)
        {
            myVectorFunction = vectorFunction;
            myVisitedPairs = visitedPairs;
            myCallStack = callStack;
        }

        public void Execute()
        {
            SetInputRequirements(myVectorFunction.GetContainedValue() as VectorFunction, myVisitedPairs, myCallStack);
        }

        /// <summary>
        /// Walks the input graph depth-first. visitedPairs maps each parent/input edge to the
        /// parent's ExternalHistory at the last descent. An edge is walked again only when that
        /// history has grown. For example, a first visit at 10 records 10, a later visit at 25
        /// records 25 and recurses, and a visit at 10 or less is skipped.
        /// </summary>
        private void SetInputRequirements(VectorFunction function, Hashtable visitedPairs, Stack callStack)
        {
            // This runs before the cycle check, so a function reached again along a cycle still
            // gets updated, but its inputs are not descended a second time.
            function.SetInputRequirements();
            VectorFunction[] inputs = function.InputFunctions;
            if (callStack.Contains(function))
            {
                return;
            }

            // callStack holds only the current path. The Pop after the loop keeps it that way, so
            // the same function can be visited again later along a different branch.
            callStack.Push(function);
            foreach (VectorFunction input in inputs)
            {
                VectorFunctionPair pair = new VectorFunctionPair(function, input);
                if (visitedPairs.Contains(pair))
                {
                    int lastrun = (int)visitedPairs[pair];
                    if (lastrun < function.ExternalHistory)
                    {
                        visitedPairs[pair] = function.ExternalHistory;
                        SetInputRequirements(input, visitedPairs, callStack);
                    }
                }
                else
                {
                    visitedPairs[pair] = function.ExternalHistory;
                    SetInputRequirements(input, visitedPairs, callStack);
                }
            }
            callStack.Pop();
        }
    }


    [Serializable]
    internal class MyCreatePlotVectorShim
    {
        ObjectHandle2 myVectorFunction;
        ObjectHandle2 myPlotMethodInfo;
        object[] myParameters;
        ArrayList myRegisteredObjects;

        public MyCreatePlotVectorShim(ObjectHandle2 vectorFunction, ObjectHandle2 plotMethodInfo,
            object[] parameters, ArrayList registeredObjects)
        {
            myVectorFunction = vectorFunction;
            myPlotMethodInfo = plotMethodInfo;
            myParameters = parameters;
            myRegisteredObjects = registeredObjects;
        }

        public void Execute()
        {
            // Index 0 is always the registered-objects list, and the study parameters follow it.
            // For example, two parameters give an array of length 3.
            object[] parameters = new object[myParameters.Length + 1];
            parameters[0] = myRegisteredObjects;
            for (int i = 0; i < myParameters.Length; i++)
            {
                object par = myParameters[i];
                if (par is EnumValue)
                {
                    EnumValue enumVal = (EnumValue)par;
                    Type enumType = RuntimeEnumSupport.FindEnumType(enumVal.Name);
                    // The parse ignores case. The converted value is written back into
                    // myParameters, so a second Execute sees the enum value and does not parse it
                    // again.
                    object converted = Enum.Parse(enumType, enumVal.Value, true);
                    myParameters[i] = converted;
                }
                parameters[i + 1] = myParameters[i];
            }

            // The slot holds the handle that MyGetPlotExpressionShim stored, so it is unwrapped
            // twice to reach the MethodInfo.
            ObjectHandle2 methodInfoHandle = (ObjectHandle2)myPlotMethodInfo.GetContainedValue();
            MethodInfo method = (MethodInfo)methodInfoHandle.GetContainedValue();

            ParameterInfo[] pinfos = method.GetParameters();

            // The invoke target is null, so the method must be static, and its result is cast to
            // VectorFunction.
            VectorFunction plot = (VectorFunction)method.Invoke(null, parameters);

            myVectorFunction.SetContainedValue(plot);
        }
    }

    [Serializable]
    class MyGetDisplacement
    {
        ObjectHandle2 myMethodInfo; object[] myParameters; ObjectHandle2 myResultSlot;
        public MyGetDisplacement(ObjectHandle2 displacementMethodInfo,
            object[] parameters, ObjectHandle2 resultSlot)
        {
            myMethodInfo = displacementMethodInfo;
            myParameters = parameters;
            myResultSlot = resultSlot;
        }

        public void Execute()
        {
            ObjectHandle2 methodInfoHandle = (ObjectHandle2)myMethodInfo.GetContainedValue();
            MethodInfo method = (MethodInfo)methodInfoHandle.GetContainedValue();

            ParameterInfo[] pinfos = method.GetParameters();

            // Unlike MyCreatePlotVectorShim, the parameters are passed as given, with no
            // registered-objects entry and no enum conversion. The result is unboxed, so the
            // method must return int.
            int displacement = (int)method.Invoke(null, myParameters);
            // The slot receives the boxed int directly, not wrapped in an ObjectHandle2 as in the
            // other shims.
            myResultSlot.SetContainedValue(displacement);
        }
    }



    #endregion
}
