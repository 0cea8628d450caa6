/*
 * Uses reflection to turn public methods of an object or a type into entries of a
 * FunctionCollection. CreateFrom sorts each method by its attributes. A method marked
 * ImplicitConversion becomes a ReflectedImplicitTypeCoverter. A method marked AggregationModifier
 * becomes a ReflectedAggregationModifierFunction, and this check runs only for instances. Every
 * other method becomes a ReflectedFunction. Each wrapper keeps the MethodInfo and the target
 * object and forwards calls to MethodInfo.Invoke. It reads names from OverrideFunctionName and
 * FunctionDisplayName attributes when they are present.
 */
using System.Reflection;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
    /// <summary>
    /// Gives a method a display name that ReflectedAggregationModifierFunction.GetDisplayName
    /// prefers over an OverrideFunctionName name or the method name; only one is allowed per
    /// method.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false)]
    public class FunctionDisplayNameAttribute : System.Attribute
    {
        public readonly string Name;
        public FunctionDisplayNameAttribute(string name)
        {
            // A null or empty name fails this check.
            Param.Check(name != null && name.Length > 0);
            Name = name;
        }
    }

    /// <summary>
    /// Adapts one MethodInfo to Function; myTarget is the instance to invoke on, or null for static
    /// methods as CreateFrom(Type) passes.
    /// </summary>
    public class ReflectedFunction : Function
    {
        private readonly MethodInfo myMethod;
        private readonly object myTarget;

        public ReflectedFunction(MethodInfo method, object target)
        {
            Param.NotNull(method);
            myMethod = method;
            myTarget = target;
        }

        public System.Type GetReturnType()
        {
            return myMethod.ReturnType;
        }

        public System.Type[] GetParameterTypes()
        {
            // Copies each parameter's declared type in order, so index i of the result matches
            // index i of the arguments Call expects.
            ParameterInfo[] ss = myMethod.GetParameters();
            System.Type[] result = new System.Type[ss.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = ss[i].ParameterType;
            }
            return result;
        }

        public object Call(object[] parameters)
        {
            // Arguments go to MethodInfo.Invoke in declaration order; an exception thrown by the
            // method arrives wrapped in TargetInvocationException.
            return myMethod.Invoke(myTarget, parameters);
        }

        public string GetName()
        {
            // The inherit flag is false, so only attributes declared directly on this method
            // count; when one is present its Name replaces the method name, so for example Add
            // appears as "+".
            object[] ss = myMethod.GetCustomAttributes(typeof(OverrideFunctionNameAttribute), false);
            if (ss.Length > 0)
                return ((OverrideFunctionNameAttribute) ss[0]).Name;
            else
                return myMethod.Name;
        }

        public string[] GetParameterDiscriminators()
        {
            // Returns an array of nulls, one per parameter: a two-parameter method yields {null,
            // null}.
            return new string[myMethod.GetParameters().Length];
        }
    }

    /// <summary>
    /// Does the same reflection wrapping as ReflectedFunction, and adds GetDisplayName for methods
    /// marked with AggregationModifierAttribute.
    /// </summary>
    public class
        ReflectedAggregationModifierFunction
        :
            AggregationModifierFunction,
            Function
    {
        private readonly MethodInfo myMethod;
        private readonly object myTarget;

        public ReflectedAggregationModifierFunction(MethodInfo method, object target)
        {
            Param.NotNull(method);
            myMethod = method;
            myTarget = target;
        }

        public System.Type GetReturnType()
        {
            return myMethod.ReturnType;
        }

        public System.Type[] GetParameterTypes()
        {
            ParameterInfo[] ss = myMethod.GetParameters();
            System.Type[] result = new System.Type[ss.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = ss[i].ParameterType;
            }
            return result;
        }

        public object Call(object[] parameters)
        {
            return myMethod.Invoke(myTarget, parameters);
        }

        public string GetName()
        {
            object[] ss = myMethod.GetCustomAttributes(typeof(OverrideFunctionNameAttribute), false);
            if (ss.Length > 0)
                return ((OverrideFunctionNameAttribute) ss[0]).Name;
            else
                return myMethod.Name;
        }

        public string[] GetParameterDiscriminators()
        {
            return new string[myMethod.GetParameters().Length];
        }

        public string GetDisplayName()
        {
            // Name lookup falls through three steps: FunctionDisplayName first, then
            // OverrideFunctionName, then the method's own name.
            object[] ss = myMethod.GetCustomAttributes(typeof(FunctionDisplayNameAttribute), false);
            if (ss.Length > 0)
                return ((FunctionDisplayNameAttribute) ss[0]).Name;
            else
            {
                ss = myMethod.GetCustomAttributes(typeof(OverrideFunctionNameAttribute), false);
                if (ss.Length > 0)
                    return ((OverrideFunctionNameAttribute) ss[0]).Name;
                else
                    return myMethod.Name;
            }
        }
    }

    /// <summary>
    /// Wraps a one-parameter, non-void method as a conversion from its parameter type to its return
    /// type.
    /// </summary>
    public class ReflectedImplicitTypeCoverter : ImplicitTypeCoverter
    {
        private readonly MethodInfo myMethod;
        private readonly object myTarget;


        public ReflectedImplicitTypeCoverter(MethodInfo method, object target)
        {
            Param.NotNull(method);
            // These checks guard GetSourceType, which indexes parameter 0, and GetTargetType,
            // which would otherwise report void.
            Param.Check(method.ReturnType != typeof(void));
            Param.Check(method.GetParameters().Length == 1);
            myMethod = method;
            myTarget = target;
        }

        public System.Type GetTargetType()
        {
            return myMethod.ReturnType;
        }

        public System.Type GetSourceType()
        {
            return myMethod.GetParameters()[0].ParameterType;
        }

        public object Convert(object o)
        {
            // The single value is placed in a one-element array for Invoke.
            return myMethod.Invoke(myTarget, new object[] {o});
        }

        public string GetDiscriminator()
        {
            // Reflected conversions give no discriminator.
            return null;
        }
    }

    public class ReflectionBasedFunctionFinder
    {
        /// <summary>
        /// Scans the object's public instance methods, including inherited ones such as ToString,
        /// and binds each one to o. ImplicitConversion wins over AggregationModifier when a method
        /// has both, and unmarked methods become plain functions.
        /// </summary>
        public static FunctionCollection CreateFrom(object o)
        {
            FunctionCollection result = new FunctionCollection();
            MethodInfo[] ss = o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public);
            foreach (MethodInfo mi in ss)
            {
                if (mi.GetCustomAttributes(typeof (ImplicitConversionAttribute), false).Length != 0)
                {
                    result.Add(new ReflectedImplicitTypeCoverter(mi, o));
                    continue;
                }
                if (mi.GetCustomAttributes(typeof (AggregationModifierAttribute), false).Length != 0)
                {
                    result.Add(new ReflectedAggregationModifierFunction(mi, o));
                    continue;
                }
                result.Add(new ReflectedFunction(mi, o));
            }
            return result;
        }

        /// <summary>
        /// Static counterpart of the instance version. It takes the public static methods declared
        /// on t and uses a null target. AggregationModifierAttribute is not checked here, so
        /// methods marked with it become plain ReflectedFunction entries.
        /// </summary>
        public static FunctionCollection CreateFrom(System.Type t)
        {
            FunctionCollection result = new FunctionCollection();
            MethodInfo[] ss = t.GetMethods(BindingFlags.Static | BindingFlags.Public);
            foreach (MethodInfo mi in ss)
            {
                if (mi.GetCustomAttributes(typeof (ImplicitConversionAttribute), false).Length != 0)
                {
                    result.Add(new ReflectedImplicitTypeCoverter(mi, null));
                    continue;
                }
                result.Add(new ReflectedFunction(mi, null));
            }
            return result;
        }
    }
}
