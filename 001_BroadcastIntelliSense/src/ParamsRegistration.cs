namespace Broadcast.IntelliSense
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows.Forms;

    using ExcelDna.Integration;

    /// <summary>
    /// Class to implement the missing parameter arrays in XLL registration.
    /// </summary>
    public static partial class ParamsRegistration
    {
        /// <summary>
        /// Process the registrations to cater for params operators
        /// </summary>
        /// <param name="registrations">An enumeration of function registrations.</param>
        /// <returns>An enumeration of all the function registrations including those with params arrays.</returns>
        public static IEnumerable<ExcelFunctionRegistration> ProcessParamsRegistrations(
            this IEnumerable<ExcelFunctionRegistration> registrations)
        {
            var newRegistrations = new List<ExcelFunctionRegistration>();

            // New registration were created to cope with the params[]
            // now these have to be declared to Excel
            foreach (var reg in registrations)
            {
                try
                {
                    if (!IsParamsMethod(reg))
                    {
                        newRegistrations.Add(reg);
                        continue;
                    }

                    // In the registration the generic argument name is
                    // set to the actual argument name and the description
                    // is retained. The parameter takes the actual attribute.
                    // Therefore to generate a copy of the attribute, the
                    // relevant properties are copied from the params attribute
                    // to a new attribute and appended to the end of the
                    // attribute list

                    // wrap the lambda
                    reg.FunctionLambda = WrapMethodParams(reg.FunctionLambda);

                    // The params array is always the last parameter registration. Its name gets
                    // "..." and the unnamed copies added below repeat its description and
                    // AllowReference.
                    var attr = reg.ParameterRegistrations.Last();
                    // With the ParamArrayAttribute gone, IsParamsMethod no longer matches this
                    // registration.
                    attr.CustomAttributes.RemoveAll(att => att is ParamArrayAttribute);

                    var paramsAtt = attr.ArgumentAttribute;
                    paramsAtt.Name = paramsAtt.Name + "...";

                    // Add a new copy of the attribute
                    reg.ParameterRegistrations.Add(
                        new ExcelParameterRegistration(
                            new ExcelArgumentAttribute
                            {
                                Name = string.Empty,
                                Description = paramsAtt.Description,
                                AllowReference = paramsAtt.AllowReference
                            }));

                    // Calculate the number of extra argument registrations we need
                    var addArgCount = reg.FunctionLambda.Parameters.Count - reg.ParameterRegistrations.Count;

                    // Create the new argument registrations
                    for (int i = 0; i < addArgCount; i++)
                    {
                        reg.ParameterRegistrations.Add(
                            new ExcelParameterRegistration(
                                new ExcelArgumentAttribute
                                {
                                    Name = string.Empty,
                                    Description = paramsAtt.Description,
                                    AllowReference = paramsAtt.AllowReference
                                }));
                    }
                }
                catch (Exception ex)
                {
                    // A registration that throws is logged and left out of the result rather than
                    // stopping the others.
                    Logger.Error(ex as Exception);
                    continue;
                }

                newRegistrations.Add(reg);
            }

            return newRegistrations as List<ExcelFunctionRegistration>;
        }

        /// <summary>
        /// Wrap the method in a lambda to cope with the params arrays.
        /// </summary>
        /// <param name="functionLambda">An expression defining the target.</param>
        /// <returns>A single expression that handles the parameter array.</returns>
        private static LambdaExpression WrapMethodParams(LambdaExpression functionLambda)
        {
            // maxParams is the wrapper's total argument count, fixed ones included. It must stay
            // 29 or 125, since the delegate type chosen below is picked by comparing with 125.
            var maxParams = 29;
            if (ExcelDnaUtil.ExcelVersion >= 12.0)
            {
                maxParams = 125;
            }

            // collect the parameters for the original function
            var origParams = functionLambda.Parameters.Take(functionLambda.Parameters.Count - 1).ToList();
            var origParamsCount = origParams.Count;
            var funcParams = new List<ParameterExpression>(origParams);

            // expressions and variables making up the body of the wrapper
            var blockExpressions = new List<Expression>();
            var blockVariables = new List<ParameterExpression>();

            // index of the last parameter that is not missing
            var lastIndex = Expression.Variable(typeof(int));
            blockVariables.Add(lastIndex);
            // Staying at 0 means every optional argument is ExcelMissing, which gives an empty
            // array rather than null.
            blockExpressions.Add(Expression.Assign(lastIndex, Expression.Constant(0)));

            // funcParams already holds origParamsCount entries, so funcParams[i - 1] is "arg" + i.
            // With 2 fixed arguments and maxParams 125, this adds arg3 to arg125, 123 in all.
            for (int i = origParamsCount + 1; i <= maxParams; i++)
            {
                funcParams.Add(Expression.Parameter(typeof(object), "arg" + i));

                // test if the parameter is ExcelMissing
                blockExpressions.Add(Expression.IfThen(
                    Expression.Not(Expression.TypeIs(funcParams[i - 1], typeof(ExcelMissing))),
                    Expression.Assign(lastIndex, Expression.Constant(i))));
            }

            // collect the present parameters in a list
            var paramArrayType = functionLambda.Parameters.Last().Type;
            var elementType = paramArrayType.GetElementType();
            var listType = typeof(List<>).MakeGenericType(elementType);

            var listVariable = Expression.Variable(listType);
            blockVariables.Add(listVariable);
            blockExpressions.Add(Expression.Assign(listVariable, Expression.New(listType)));

            // Only trailing missing arguments are dropped. Missing ones before the last present
            // one are still added. With arg3 and arg5 present and arg4 missing, lastIndex is 5 and
            // the list gets arg3, arg4 and arg5.
            for (int i = origParamsCount + 1; i <= maxParams; i++)
            {
                blockExpressions.Add(Expression.IfThen(
                    Expression.GreaterThanOrEqual(lastIndex, Expression.Constant(i)),
                    Expression.Call(listVariable, "Add", null, funcParams[i - 1])));
            }

            // convert the list to the params array
            var arrayVariable = Expression.Variable(paramArrayType);
            blockVariables.Add(arrayVariable);
            // ToArray yields the element type's array, which matches the original params parameter
            // type.
            blockExpressions.Add(Expression.Assign(arrayVariable, Expression.Call(listVariable, "ToArray", null)));

            // list of expressions to use to invoke the original method
            var invokeArguments = new List<Expression>(origParams);
            invokeArguments.Add(arrayVariable);
            // As the block's last expression, this call's result becomes the wrapper's return
            // value.
            blockExpressions.Add(Expression.Invoke(functionLambda, invokeArguments));

            var block = Expression.Block(blockVariables, blockExpressions);

            // The delegate's type arguments are the fixed types, then object for each optional
            // slot, then the return type. With 2 fixed arguments and maxParams 125, that is 2 +
            // 123 + 1 = 126.
            var typeList = (from pi in origParams select pi.Type).ToList();
            var padding = maxParams - typeList.Count;
            for (int i = 0; i < padding; i++)
            {
                typeList.Add(typeof(object));
            }

            typeList.Add(functionLambda.ReturnType);

            var type2 = (maxParams == 125) ?
                typeof(CustomFunc125<,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,,>) :
                typeof(CustomFunc29<,,,,,,,,,,,,,,,,,,,,,,,,,,,,,>);

            var funcType = type2.MakeGenericType(typeList.ToArray());

            var lambda = Expression.Lambda(funcType, block, funcParams);

            return lambda as LambdaExpression;
        }

        /// <summary>
        /// Determine if this is params method.
        /// </summary>
        /// <param name="reg">An ExcelFunctionRegistration instance defining the method.</param>
        /// <returns>True if it is params method.</returns>
        private static bool IsParamsMethod(ExcelFunctionRegistration reg)
        {
            var lastParam = reg.ParameterRegistrations.LastOrDefault();
            if (lastParam == null)
            {
                return false;
            }

            // Both checks are needed: the attribute marks a params parameter, and the array type
            // supplies the element type used by the wrapper.
            return lastParam.CustomAttributes.Any(att => att is ParamArrayAttribute) &&
                reg.FunctionLambda.Parameters.Last().Type.IsArray;
        }
    }
}
