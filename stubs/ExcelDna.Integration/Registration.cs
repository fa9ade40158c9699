// Stand-in for Excel-DNA's function registration API (ExcelFunctionRegistration, ExcelParameterRegistration,
// ExcelRegistration), kept in namespace ExcelDna.Integration, which is the only one the add-in imports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ExcelDna.Host;

namespace ExcelDna.Integration
{
    public class ExcelFunctionRegistration
    {
        public ExcelFunctionAttribute FunctionAttribute { get; set; }
        public LambdaExpression FunctionLambda { get; set; }
        public List<ExcelParameterRegistration> ParameterRegistrations { get; private set; }

        /// <summary>A lambda calling the method with one parameter per method parameter, of its declared type.</summary>
        public ExcelFunctionRegistration(MethodInfo methodInfo)
        {
            FunctionAttribute = methodInfo.GetCustomAttribute<ExcelFunctionAttribute>() ?? new ExcelFunctionAttribute();
            if (string.IsNullOrEmpty(FunctionAttribute.Name)) FunctionAttribute.Name = methodInfo.Name;
            var parameters = methodInfo.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToList();
            FunctionLambda = Expression.Lambda(Expression.Call(methodInfo, parameters), FunctionAttribute.Name, parameters);
            ParameterRegistrations = methodInfo.GetParameters().Select(p => new ExcelParameterRegistration(p)).ToList();
        }
    }

    public class ExcelParameterRegistration
    {
        public ExcelArgumentAttribute ArgumentAttribute { get; private set; }
        /// <summary>The parameter's other attributes (ParamArrayAttribute among them).</summary>
        public List<object> CustomAttributes { get; private set; }

        public ExcelParameterRegistration(ExcelArgumentAttribute argumentAttribute)
        {
            ArgumentAttribute = argumentAttribute;
            CustomAttributes = new List<object>();
        }

        internal ExcelParameterRegistration(ParameterInfo parameter)
            : this(parameter.GetCustomAttribute<ExcelArgumentAttribute>() ?? new ExcelArgumentAttribute { Name = parameter.Name })
        {
            CustomAttributes.AddRange(parameter.GetCustomAttributes(true).Where(a => !(a is ExcelArgumentAttribute)));
        }
    }

    public static class ExcelRegistration
    {
        /// <summary>Every public static [ExcelFunction] method of the loaded add-in, explicit ones included.</summary>
        public static IEnumerable<ExcelFunctionRegistration> GetExcelFunctions()
        {
            return AddInHost.AddInTypes
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.IsDefined(typeof(ExcelFunctionAttribute), false))
                .Select(m => new ExcelFunctionRegistration(m))
                .ToList();
        }

        /// <summary>Registers each lambda under its function name; a later registration of a name replaces the earlier one.</summary>
        public static void RegisterFunctions(this IEnumerable<ExcelFunctionRegistration> registrations)
        {
            foreach (var registration in registrations) AddInHost.Register(registration);
        }
    }
}
