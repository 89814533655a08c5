/*
 * Finds a method by name and parameter types when those types involve generic parameters, which
 * exact type matching cannot express. The public overloads supply binding flags and, for
 * interfaces, also search the inherited interfaces. The private worker shares its result through a
 * ref argument, so a second match anywhere throws AmbiguousMatchException.
 */
using System;
using System.Reflection;

namespace EVVEVAN.Common.LinqToMU.Helpers {
    public static class GetMethodExtensions {
        /// <summary>
        /// Searches public and non-public, instance and static methods, plus public and protected
        /// static ones from base classes.
        /// </summary>
        public static System.Reflection.MethodInfo GetMethodExt(this Type thisType,
                                                      string name,
                                                      params Type[] parameterTypes) {
            return GetMethodExt(thisType,
                                name,
                                BindingFlags.Instance | BindingFlags.Static |
                                BindingFlags.Public | BindingFlags.NonPublic |
                                BindingFlags.FlattenHierarchy,
                                parameterTypes);
        }

        public static System.Reflection.MethodInfo GetMethodExt(this Type thisType,
                                                      string name,
                                                      BindingFlags bindingFlags,
                                                      params Type[] parameterTypes) {
            MethodInfo matchingMethod = null;
            GetMethodExt(ref matchingMethod,
                            thisType,
                            name,
                            bindingFlags,
                            parameterTypes);

            // Type.GetMember on an interface leaves out members of the interfaces it extends, so
            // these are searched in turn when the interface itself yields nothing.
            if (matchingMethod == null && thisType.IsInterface) {
                foreach (Type type in thisType.GetInterfaces()) {
                    GetMethodExt(ref matchingMethod,
                                type,
                                name,
                                bindingFlags,
                                parameterTypes);
                }
            }

            return matchingMethod;
        }

        private static void GetMethodExt(ref System.Reflection.MethodInfo matchingMethod,
            Type type,
            string name,
            BindingFlags bindingFlags,
            params Type[] parameterTypes) {
                MemberInfo[] members = type.GetMember(name, MemberTypes.Method, bindingFlags);

            foreach (MethodInfo methodInfo in members) {
                var parameterInfos = methodInfo.GetParameters();
                if (parameterInfos.Length == parameterTypes.Length) {
                    int i;
                    for (i = 0; i < parameterInfos.Length; i++) {
                        if (!IsSimilarType(parameterInfos[i].ParameterType, parameterTypes[i]))
                            break;
                    }
                    // i reaches the count only if no parameter failed IsSimilarType; candidates
                    // with a different parameter count were skipped above.
                    if (i == parameterInfos.Length) {
                        if (matchingMethod == null)
                            matchingMethod = methodInfo;
                        else
                            throw new AmbiguousMatchException("More than one matching method found!");
                    }
                }
            }
        }

        /// <summary>
        /// Compares two types loosely after stripping ref: arrays by element type, any two generic
        /// parameters (or the placeholder T) as equal, generic types by their arguments pairwise.
        /// Example: IEnumerable&lt;TSource&gt; against the open IEnumerable&lt;&gt; compares
        /// TSource with the definition's own parameter, both generic parameters, so they match.
        /// </summary>
        public static bool IsSimilarType(this Type thisType, Type type) {
            // Ignore any 'ref' types
            if (thisType.IsByRef)
                thisType = thisType.GetElementType();
            if (type.IsByRef)
                type = type.GetElementType();

            // Handle array types
            if (thisType.IsArray && type.IsArray)
                return thisType.GetElementType().IsSimilarType(type.GetElementType());

            // If the types are identical, or they're both generic parameters or the
            // the same core type, then we are done
            if ((thisType == type) || 
                ((thisType.IsGenericParameter || thisType == typeof(T)) && (type.IsGenericParameter || type == typeof(T)))
                )
                return true;

            // Handle any generic arguments
            if (thisType.IsGenericType && type.IsGenericType) {
                Type[] thisArguments = thisType.GetGenericArguments();
                Type[] arguments = type.GetGenericArguments();
                // Differing argument counts fall through to false, which tells Func<TSource,bool>
                // from Func<TSource,int,bool>.
                if (thisArguments.Length == arguments.Length) {
                    for (int i = 0; i < thisArguments.Length; ++i) {
                        if (!thisArguments[i].IsSimilarType(arguments[i]))
                            return false;
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Placeholder that IsSimilarType treats like a generic parameter.
        /// </summary>
        public class T {

        }
    }
}
