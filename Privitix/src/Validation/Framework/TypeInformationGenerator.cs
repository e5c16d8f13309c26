using System;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using Privitix.Validation.Framework.Attributes;

namespace Privitix.Validation.Framework
{

    /// <summary>
    /// This class is used to retrieve a tree of all serializable, and validated types in an assembly(s), which can be useable
    /// in the front end of an application to display validation, and type information.  You can extend how this class
    /// decides what is to be validatable, and what markup is used to discriminate what is validatable through a customized
    /// implementation of the <c>IDescribePropertiesWithValidation</c>
    /// </summary>
    public class TypeInformationGenerator
    {
        private readonly IDescribePropertiesWithValidation _propertyDescriber;


        public TypeInformationGenerator(IDescribePropertiesWithValidation propertyDescriber)
        {
            _propertyDescriber = propertyDescriber;
        }

        /// <summary>
        /// Takes in the assembly types you wish to scan, walks down the object graph of each type, adding descriptions of
        /// each SERIALIZABLE type, and each SERIALIZABLE and VALIDATABLE property of that type.  
        /// </summary>
        /// <param name="types"> the assembly types you wish to scan</param>
        /// <returns></returns>
        public Dictionary<Type, List<TypeDescription>> RecursiveCreateFromAssembly(Type[] types)
        {
            // The result maps each scanned type to its property descriptions; types that produced
            // no descriptions are left out.
            Dictionary<Type, List<TypeDescription>> processedTypes = new Dictionary<Type, List<TypeDescription>>();
            // Shared across every root type, so a type reached from an earlier root is never
            // walked again for a later one.
            List<Type> visitedTypes = new List<Type>();
            foreach (Type type in types)
            {
                // Each root gets a fresh dictionary, because AddChildren adds with Dictionary.Add
                // and would throw on a key already present.
                Dictionary<Type, List<TypeDescription>> currentTypes = new Dictionary<Type, List<TypeDescription>>();
                AddChildren(type, currentTypes, visitedTypes);
                foreach (var visitedType in currentTypes)
                {
                    // First entry wins on duplicates, and an empty description list is dropped,
                    // e.g. a type without Serialize on it.
                    if (!processedTypes.Keys.Contains(visitedType.Key) && visitedType.Value.Count > 0)
                    {
                        processedTypes.Add(visitedType.Key, visitedType.Value);
                    }
                }
            }
            return processedTypes;
        }

        /// <summary>
        /// Takes in an assembly and returns a dictionary containing type description for all types contained within that
        /// assembly, as well as the child types for those properties.
        /// </summary>
        /// <param name="assembly"> The assembly to scan </param>
        public Dictionary<Type, List<TypeDescription>> RecursiveCreateFromAssembly(System.Reflection.Assembly assembly)
        {
            return RecursiveCreateFromAssembly(assembly.GetTypes());
        }




        /// <summary>
        /// Adds the child types to it's children list
        /// </summary>
        /// <param name="node"></param>
        /// <param name="processedTypes"></param>
        /// <param name="visitedTypes"></param>
        public void AddChildren(Type node, Dictionary<Type, List<TypeDescription>> processedTypes, List<Type> visitedTypes)
        {
            // Stops recursion when a collection type has no generic argument to strip.
            if (node == null)
            {
                return ;
            }
            // Marked visited before recursing, so self-referencing or cyclic types end instead of
            // looping forever.
            visitedTypes.Add(node);

            List<TypeDescription> subNodes = new List<TypeDescription>();

            // Decided once per type; when false, properties are still walked for child types but
            // none are described.
            var shouldValidate = _propertyDescriber.ShouldBeScannedForValidation(node);

            // Method signatures are walked too, so types reached only as parameters or return
            // values still get scanned.
            foreach (System.Reflection.MethodInfo methodInfo in node.GetMethods())
            {
                // get all the parameters, and the return type
                List<Type> parameters = new List<Type>() { methodInfo.ReturnType };
                parameters.AddRange(methodInfo.GetParameters().Select(x => x.ParameterType));
                // map those types
                foreach (Type parameterType in parameters)
                {
                    // if collection, strip off the collention using
                    Type curType;
                    // Any type in a System.Collections namespace is replaced by its first generic
                    // argument, e.g. List<Order> becomes Order; a non-generic collection yields
                    // null and is skipped.
                    if (parameterType.Namespace != null && parameterType.Namespace.Contains("System.Collections"))
                        curType = parameterType.GetGenericArguments().FirstOrDefault();
                    else
                        curType = parameterType;

                    if (curType == null)
                        continue;

                    // If this type hasn't been visited, and it isn't a built in type, recurse.
                    if ((!visitedTypes.Contains(curType)) && (!TypeChecking.IsSimpleType(curType)) && (!TypeChecking.IsSimpleType(curType.GetElementType())))
                    {
                        AddChildren(curType, processedTypes, visitedTypes);
                    }
                }
            }


            foreach (System.Reflection.PropertyInfo property in node.GetProperties())
            {
                Type typeToDisplay;
                var isCollection = false;
                // if is a collection, decorate with the collection type, and recurse down the generic args.
                if (property.PropertyType.Namespace != null && property.PropertyType.Namespace.Contains("System.Collections"))
                {
                    // Only the first generic argument is kept, so for Dictionary<string, Order>
                    // the value type Order is never described.
                    typeToDisplay = property.PropertyType.GetGenericArguments().FirstOrDefault();
                    isCollection = true;
                }
                else
                    typeToDisplay = property.PropertyType;
                if (typeToDisplay == null)
                    continue;

                // If this type hasn't been visited, and it isn't a built in type, recurse.
                if ((!visitedTypes.Contains(typeToDisplay)) && (!TypeChecking.IsSimpleType(typeToDisplay)) && (!TypeChecking.IsSimpleType(typeToDisplay.GetElementType())))
                {
                    AddChildren(typeToDisplay, processedTypes, visitedTypes);
                }
                // Recursion runs before this check, so children of a type that is not scanned are
                // still collected.
                if (!shouldValidate)
                    continue;

                var serializedProperty = MakeTypeDescriptionFromProperty(property, typeToDisplay, isCollection);
                // Properties without validation rules still get a path and type, but with no
                // Validation entry.
                if (serializedProperty != null)
                    subNodes.Add(serializedProperty);
                else
                {
                    subNodes.Add(new TypeDescription()
                                     {
                                         Path = _propertyDescriber.FormatPathName(property.Name),
                                         Type = typeToDisplay + (isCollection ? "[]" : "")
                                     });
                }

            }
            // Add throws if this node is already in the dictionary.
            processedTypes.Add(node, subNodes);
           }

        private void SafeAddType(Type type, Dictionary<Type, List<TypeDescription>> processedTypes, List<Type> visitedTypes)
        {
        }

        /// <summary>
        /// Generates a TypeDescription based on the properties validation attributes
        /// </summary>
        /// <param name="property">The property to examine</param>
        /// <param name="typeToDisplay"> a type used to get the type for the type description</param>
        /// <param name="isCollection"> if the type is a collection (adds [] to the type path)</param>
        /// <returns></returns>
        private TypeDescription MakeTypeDescriptionFromProperty(System.Reflection.PropertyInfo property, Type typeToDisplay, bool isCollection)
        {
            TypeDescription ret = null;
            object[] attributes = property.GetCustomAttributes(false);
            // A property needs both the describer's approval and at least one ValidationAttribute;
            // otherwise null is returned.
            if (_propertyDescriber.ShouldBeValidated(property) && attributes.Any(x => x is Attributes.ValidationAttribute))
            {
                var validator = new Dictionary<string, object>();
                foreach (var validationRule in attributes.Where(x => x is Attributes.ValidationAttribute))
                {

                    var pair = ((Attributes.ValidationAttribute)validationRule).ReturnValidationJson;
                    // Keyed by rule name; two attributes yielding the same name would make Add
                    // throw.
                    validator.Add(pair.Key, pair.Value);                                        
                }

                ret = new TypeDescription()
                          {
                              Path = _propertyDescriber.FormatPathName(property.Name),
                              Validation = validator,
                              Type = _propertyDescriber.FormatTypeName(typeToDisplay) + (isCollection ? "[]" : "")
                          };



            }
            return ret;
        }
    }
}
