/*
 * Runs a public method on a service taken from a Unity container, with arguments built from an
 * HTTP request. Each entry point resolves an instance under a lowercased name, then looks up the
 * target method by reflection. Arguments come from the request body as JSON, from positional
 * values, or from name/value query pairs. The method is invoked and awaited through dynamic when
 * it is declared async. Any result is then cast to the caller's type or copied into an array of
 * elements.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Threading.Tasks;
using static System.Linq.Enumerable;

namespace ZenvaFen.WebAPIExtensions
{
    /// <summary>
    /// Stateless static helpers; every call resolves its own instance and rebuilds its argument
    /// array, so nothing is shared between calls.
    /// </summary>
    public class WebAPIIOProcessor
    {
        /// <summary>
        /// Runs the method and discards its result, using positional argument values that are
        /// matched to the method's parameters by type.
        /// </summary>
        public static async Task UnityExecuteNoReturn(Microsoft.AspNetCore.Http.HttpRequest message,
            Unity.IUnityContainer container,
            Type diType,
            string diName,
            string method,
            ICollection<object> parameters = null)
        {
            // The registration name is lowercased before the lookup, so only registrations made
            // under a lowercase name are found.
            var type = container.Resolve(diType, diName.ToLower());

            var methodDesc = FindMethod(type, method, parameters);

            // Methods declared async carry AsyncStateMachineAttribute; only those are awaited, and
            // a non-async method that returns a Task is invoked without awaiting it.
            if (System.Reflection.CustomAttributeExtensions.GetCustomAttribute(methodDesc, typeof(AsyncStateMachineAttribute)) != null)
            {
                // Arguments are built before Invoke runs, and the returned task is awaited through
                // dynamic so its concrete Task type need not be known here.
                await (dynamic)methodDesc.Invoke(type, await BuildParameters(message, methodDesc.GetParameters(), parameters));
            }
            else
            {
                var p = await BuildParameters(message, methodDesc.GetParameters(), parameters);
                methodDesc.Invoke(type, p);
            }
        }
        /// <summary>
        /// Same flow as the no-return variant, but the method's result is cast to T.
        /// </summary>
        public static async Task<T> UnityExecuteSingleReturn<T>(Microsoft.AspNetCore.Http.HttpRequest message,
            Unity.IUnityContainer container,
            Type diType,
            string diName,
            string method,
            ICollection<object> parameters = null)
        {
            var type = container.Resolve(diType, diName.ToLower());

            var methodDesc = FindMethod(type, method, parameters);

            if (System.Reflection.CustomAttributeExtensions.GetCustomAttribute(methodDesc, typeof(AsyncStateMachineAttribute)) != null)
            {
                // Awaiting the dynamic task yields the value of a Task<X>, which ProcessOutput
                // then casts to T.
                return ProcessOutput<T>(await (dynamic)methodDesc.Invoke(type, await BuildParameters(message, methodDesc.GetParameters(), parameters)));
            }
            else
            {
                var p = await BuildParameters(message, methodDesc.GetParameters(), parameters);
                return ProcessOutput<T>(methodDesc.Invoke(type, p));
            }
        }
        /// <summary>
        /// Returns the method's enumerable result as an array whose elements are each cast to T.
        /// </summary>
        public static async Task<ICollection<T>> UnityExecuteMultiReturn<T>(Microsoft.AspNetCore.Http.HttpRequest message,
            Unity.IUnityContainer container,
            Type diType,
            string diName,
            string method,
            ICollection<object> parameters = null)
        {
            var type = container.Resolve(diType, diName.ToLower());

            var methodDesc = FindMethod(type, method, parameters);

            if (System.Reflection.CustomAttributeExtensions.GetCustomAttribute(methodDesc, typeof(AsyncStateMachineAttribute)) != null)
            {
                // Every element must be a T, or Enumerable.Cast throws InvalidCastException while
                // the array is built.
                return ProcessOutput<IEnumerable, T>(await (dynamic)methodDesc.Invoke(type, await BuildParameters(message, methodDesc.GetParameters(), parameters)));
            }
            else
            {
                var p = await BuildParameters(message, methodDesc.GetParameters(), parameters);
                return ProcessOutput<IEnumerable, T>((IEnumerable)methodDesc.Invoke(type, p));
            }
        }
        /// <summary>
        /// Variant for callers that have already parsed the request: parameters marked FromBody
        /// take the JSON token, and the others are matched to query pairs by name.
        /// </summary>
        public static async Task UnityExecuteNoReturn(Unity.IUnityContainer container,
            Type diType,
            string diName,
            string method,
            IEnumerable<KeyValuePair<string, object>> queryParams = null,
            JToken bodyParam = null)
        {
            var instance = container.Resolve(diType, diName.ToLower());
            // Lookup ignores case; GetMethod throws AmbiguousMatchException when more than one
            // public instance overload has the name.
            MethodInfo methodDescriptor = instance.GetType().GetMethod(method, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);


            if (System.Reflection.CustomAttributeExtensions.GetCustomAttribute(methodDescriptor, typeof(AsyncStateMachineAttribute)) != null)
            {
                 // BuildParametersWithBody keeps declaration order, so body and query values land
                 // in the right argument slots.
                 await (dynamic)methodDescriptor.Invoke(instance, await BuildParametersWithBody(methodDescriptor.GetParameters(), queryParams, bodyParam));
            }
            else
            {
                var p = await BuildParametersWithBody(methodDescriptor.GetParameters(), queryParams, bodyParam);
                methodDescriptor.Invoke(instance, p);
            }
        }
        /// <summary>
        /// Arguments come from query pairs by name and from the request body for FromBody
        /// parameters; the result is cast to T.
        /// </summary>
        public static async Task<T> UnityExecuteSingleReturnRequest<T>(Microsoft.AspNetCore.Http.HttpRequest message,
            Unity.IUnityContainer container,
            Type diType,
            string diName,
            string method,
            IEnumerable<KeyValuePair<string, object>> queryParams = null)
        {
            var instance = container.Resolve(diType, diName.ToLower());
            // With null values FindMethod takes its first branch and returns the first public
            // method whose name matches, ignoring case.
            MethodInfo methodDescriptor = FindMethod(instance, method, null);

            if (System.Reflection.CustomAttributeExtensions.GetCustomAttribute(methodDescriptor, typeof(AsyncStateMachineAttribute)) != null)
            {
                // Task<X> is generic and yields a value when awaited, while a plain Task yields
                // none, so for a plain Task the code awaits it and returns default(T).
                if (methodDescriptor.ReturnType.IsGenericType)
                {
                    return await (dynamic)methodDescriptor.Invoke(instance, await BuildParameters(message, methodDescriptor.GetParameters(), queryParams));
                }
                else
                {
                    await (dynamic)methodDescriptor.Invoke(instance, await BuildParameters(message, methodDescriptor.GetParameters(), queryParams));
                    return default(T);
                }
            }
            else
            {
                var p = await BuildParameters(message, methodDescriptor.GetParameters(), queryParams);
                return ProcessOutput<T>(methodDescriptor.Invoke(instance, p));
            }
        }
        /// <summary>
        /// Returns the IActionResult produced by the target method, so the method shapes the HTTP
        /// response itself.
        /// </summary>
        public static async Task<IActionResult> UnityExecuteDirectReturnRequest(Microsoft.AspNetCore.Http.HttpRequest message,
            Unity.IUnityContainer container,
            Type diType,
            string diName,
            string method,
            IEnumerable<KeyValuePair<string, object>> queryParams = null)
        {
            var instance = container.Resolve(diType, diName.ToLower());
            MethodInfo methodDescriptor = instance.GetType().GetMethod(method, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            // The invocation result is cast to Task<IActionResult> and awaited, so the target must
            // return that task type or Invoke's result fails the cast.
            return await ProcessOutput<Task<IActionResult>>(methodDescriptor.Invoke(instance, await BuildParameters(message, methodDescriptor.GetParameters(), queryParams)));
        }
        /// <summary>
        /// Unlike UnityExecuteMultiReturn this never awaits, so the target method must return an
        /// IEnumerable directly.
        /// </summary>
        public static async Task<ICollection<T>> UnityExecuteMultiReturnRequest<T>(Microsoft.AspNetCore.Http.HttpRequest message,
            Unity.IUnityContainer container,
            Type diType,
            string diName,
            string method,
            IEnumerable<KeyValuePair<string, object>> queryParams = null)
        {
            var instance = container.Resolve(diType, diName.ToLower());
            MethodInfo methodDescriptor = instance.GetType().GetMethod(method, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

            return ProcessOutput<IEnumerable, T>((IEnumerable)methodDescriptor.Invoke(instance, await BuildParameters(message, methodDescriptor.GetParameters(), queryParams)));
        }
        /// <summary>
        /// Finds most appropriate method to attempt to match args against.
        /// </summary>
        /// <param name="instance">Object instnace containing methods.</param>
        /// <param name="name">Name of the method to consider.</param>
        /// <param name="parameters">Values to attempt to match against method.</param>
        /// <returns>Closest match method.</returns>
        static MethodInfo FindMethod( object instance, string name, ICollection<object> parameters )
        {
            MethodInfo[] methodSet = instance.GetType().GetMethods();
            // Name comparison ignores case. With a single name match, or no values to compare, the
            // first match is used without checking parameter types.
            if (methodSet.Count(a => string.Compare(a.Name, name, true) == 0) == 1 || parameters == null )
            {
                return methodSet.First(a => string.Compare(a.Name, name, true) == 0);
            }
            else
            {

                //narrow down potential methods (must have at least as many parameters as the args given)
                MethodInfo candidate = null;

                // Uses each value's runtime type, so a null value cannot be typed here.
                Type[] types = BuildParameterTypes(parameters);
                // Candidates are tried from fewest parameters upward, so the smallest overload
                // that fits wins.
                foreach ( MethodInfo method in 
                        methodSet
                            .Where(a => string.Compare(a.Name, name, true) == 0)
                            .OrderBy(a => a.GetParameters().Length))
                {

                    ParameterInfo[] methodParameters = method.GetParameters();
                    // Example: values (string, int) skip Foo(int). Foo(string, int, bool) then
                    // takes the string and int parameters, used reaches 2, and it is chosen.
                    if (methodParameters.Length >= types.Length)
                    {

                        List<string> used = new List<string>();

                        //narrow down on type                           
                        foreach (Type pType in types)
                        {
                            //get the first paramter that matches by type and hasn't been used.
                            var param = methodParameters.FirstOrDefault(a => a.ParameterType == pType && !used.Contains(a.Name));
                            if (param == null)
                            {
                                break;
                            }
                            else
                            {
                                used.Add(param.Name);
                            }
                        }
                        // Matching needs exact type equality, so a value of a derived type does
                        // not match a base-typed parameter.
                        if (used.Count == types.Length)
                        {
                            candidate = method;
                            break;
                        }
                    }

                }

                // Null when no overload accepts every value type.
                return candidate;
            }
        }
        /// <summary>
        /// Collects the runtime type of each value, in the collection's order.
        /// </summary>
        static Type[] BuildParameterTypes( ICollection<object> parameters )
        {
            List<Type> types = new List<Type>();
            foreach (object obj in parameters) 
            {
                types.Add( obj.GetType() );
            }
            return types.ToArray();
        }
        /// <summary>
        /// Fills parameters in declaration order. A parameter whose type is a one-argument generic
        /// named IEnumerable is read from the body and uses no positional value, so index advances
        /// only for the others.
        /// </summary>
        static async Task<object[]> BuildParameters( Microsoft.AspNetCore.Http.HttpRequest message, ParameterInfo[] requiredParams, ICollection<object> parameters )
        {
            int index = 0;
            List<object> useParams = new List<object>();
            // A null collection is treated as empty, so every non-body parameter becomes
            // Type.Missing.
            object[] givenParams = parameters != null ? parameters.ToArray() : new object[] { };
            foreach (var p in requiredParams)
            {
                // Matches on the type's short name only, so any generic type named IEnumerable`1
                // goes this way.
                if (p.ParameterType.Name == "IEnumerable`1")
                {
                    useParams.Add(await ProcessInput(message, p.ParameterType));
                }
                else
                {
                    if (givenParams.Length > index)
                    {
                        Type pType = p.ParameterType;
                        var value = givenParams[index];

                        //pass through null
                        if (value != null && (value.GetType() == pType || pType.IsAssignableFrom(value.GetType())))
                        {
                            // The assignability check runs before the null check, so the string
                            // "null" passed to a string parameter stays a string here.
                            useParams.Add(value);
                        }
                        else if (value == null || value.ToString().ToLower() == "null")
                        {
                            // Null, or text equal to "null" ignoring case, becomes the type's
                            // default: 0 for int, null for reference types.
                            if (pType.IsValueType)
                            {
                                useParams.Add(Activator.CreateInstance(pType));
                            }
                            else
                            {
                                useParams.Add(null);
                            }
                        }
                        else
                        {
                            // Otherwise the value's text is converted: "5" for an int parameter
                            // gives 5, and "abc" fails and throws.
                            if (TryConvert(pType, value.ToString(), out Object output))
                            {
                                useParams.Add(output);
                            }
                            else
                            {
                                throw new Exception($"Type conversion failed for parameter: \"{p.Name}\"");
                            }
                        }

                    }
                    else
                    {
                        // Invoke treats Type.Missing as a request for the parameter's default
                        // value, which only an optional parameter has.
                        useParams.Add(Type.Missing);
                    }
                    index++;
                }
            }
            return useParams.ToArray();

        }
        /// <summary>
        /// Query variant: each non-body parameter takes the first pair whose key equals its name
        /// ignoring case, and any later duplicates are ignored.
        /// </summary>
        static async Task<object[]> BuildParameters(Microsoft.AspNetCore.Http.HttpRequest message, ParameterInfo[] requiredParams, IEnumerable<KeyValuePair<string, object>> queryParams)
        {
            List<object> useParams = new List<object>();
            // A null sequence is treated as empty, so required non-body parameters throw and
            // optional ones get Type.Missing.
            queryParams = queryParams ?? new KeyValuePair<string,object>[] { };
            foreach (var p in requiredParams)
            {
                // Only FromBody-marked parameters read the body; every other parameter must be
                // found among the query pairs.
                if (p.CustomAttributes.Any(x => x.AttributeType == typeof(FromBodyAttribute)))
                {
                    // BuildParametersWithBody passes a null request, so this branch also covers
                    // that caller.
                    if(message?.Body == null)
                    {
                        if (p.IsOptional)
                        {
                            useParams.Add(Type.Missing);
                        }
                        else
                        {
                            throw new Exception($"No value specified for parameter: [FromBodyParam]\"{p.Name}\"");
                        }
                    }
                    else
                    {
                        // Deserialization errors are rethrown with the parameter name and the
                        // original message.
                        try
                        {
                            useParams.Add(await ProcessInput(message, p.ParameterType));
                        }
                        catch(Exception ex)
                        {
                            throw new Exception($"Type conversion failed for parameter: [FromBodyParam]\"{p.Name}\": {ex.Message}");
                        }
                    }
                }
                else
                {
                    //Check query params
                    var qps = queryParams.Where(x => x.Key.ToLower() == p.Name.ToLower());
                    if (!qps.Any())
                    {
                        if (p.IsOptional)
                        {
                            useParams.Add(Type.Missing);
                        }
                        else
                        {
                            throw new Exception($"No value specified for parameter: \"{p.Name}\"");
                        }
                    }
                    else
                    {
                        // Unlike the positional overload, the null check comes first, so the text
                        // "null" becomes null even for a string parameter.
                        Type pType = p.ParameterType;
                        var value = qps.First().Value;

                        //pass through null
                        if (value == null || value.ToString().ToLower() == "null")
                        {
                            if (pType.IsValueType)
                                useParams.Add(Activator.CreateInstance(pType));
                            else
                                useParams.Add(null);
                        }
                        else if (value.GetType() == pType || pType.IsAssignableFrom(value.GetType()))
                        {
                            useParams.Add(value);
                        }
                        else
                        {

                            //Assume string type...
                            if (TryConvert(pType, value.ToString(), out Object output))
                            {
                                useParams.Add(output);
                            }
                            else
                            {
                                throw new Exception($"Type conversion failed for parameter: \"{p.Name}\"");
                            }
                        }
                    }
                }
                

            }
            return useParams.ToArray();

        }
        /// <summary>
        /// Reads the whole body as text and deserializes it with Newtonsoft.Json into the requested
        /// runtime type.
        /// </summary>
        public static async Task<object> ProcessInput( Microsoft.AspNetCore.Http.HttpRequest message, Type type )
        {
            // Disposing the StreamReader also disposes the request body stream it wraps.
            using (var reader = new System.IO.StreamReader(message.Body)) 
            {
                return JsonConvert.DeserializeObject(await reader.ReadToEndAsync(), type);
            }
        }
        /// <summary>
        /// Plain cast: a boxed value type must unbox to exactly T, and null cannot become a
        /// non-nullable value type.
        /// </summary>
        public static T ProcessOutput<T>(object data)
        {
            return (T)data;
        }
        /// <summary>
        /// Copies the sequence into a new array, casting each element to U.
        /// </summary>
        public static ICollection<U> ProcessOutput<T,U>(T data) where T : IEnumerable 
        {
            return Enumerable.Cast<U>(data).ToArray(); 
        }
        /// <summary>
        /// Builds arguments when the body has already been parsed into a JToken instead of read
        /// from a request.
        /// </summary>
        private static async Task<object[]> BuildParametersWithBody(ParameterInfo[] requiredParams, IEnumerable<KeyValuePair<string, object>> queryParams, JToken bodyParam)
        {
            // Without a body, FromBody parameters fall to the query builder's null-request path:
            // Type.Missing if optional, otherwise an exception.
            if (bodyParam == null)
            {
                return await BuildParameters(null, requiredParams, queryParams);
            }
            Func<ParameterInfo, bool> isBody = x => x.CustomAttributes.Any(a => a.AttributeType == typeof(FromBodyAttribute));
            // Non-body parameters are built separately and queued in their relative declaration
            // order.
            var others = new Queue<object>(await BuildParameters(null, requiredParams.Where(x => !isBody(x)).ToArray(), queryParams));
            // Rebuilds the full list in declaration order. For (int id, [FromBody] Dto d, string
            // tag), others holds [id, tag] and the result is [id, body as Dto, tag].
            return requiredParams.Select(x => isBody(x) ? bodyParam.ToObject(x.ParameterType) : others.Dequeue()).ToArray();
        }
        /// <summary>
        /// Returns false on any conversion exception instead of propagating it, and leaves output
        /// null in that case.
        /// </summary>
        private static bool TryConvert(Type t, string val, out object output)
        {

            output = null;

            try
            {

                // Uses the type's registered TypeConverter. For int, "42" gives 42 and "abc"
                // throws, so false is returned.
                output = TypeDescriptor
                                .GetConverter(t)
                                .ConvertFromString(val);

                return true;

            }
            catch
            {

                return false;

            }

        }
        /// <summary>
        /// Reports whether toCheck or any of its base classes is a construction of the open generic
        /// type, such as List&lt;&gt; for a class derived from List&lt;int&gt;.
        /// </summary>
        private static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            while (toCheck != null && toCheck != typeof(object))
            {
                // Closed generics are reduced to their definition so they can be compared with the
                // open generic.
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
                // Only the base-class chain is walked, so interfaces are never matched.
                toCheck = toCheck.BaseType;
            }
            return false;
        }
    }
}
