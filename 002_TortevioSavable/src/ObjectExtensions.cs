/*
 * Clone copies a value for placement under a new parent. Null stays null, and primitive-like
 * values (numbers, bool, char, DateTime, string) are returned as they are. Other objects must
 * supply their own copy: those implementing the generic ICloneable<> have their Clone(ISavable)
 * method called by reflection so the parent is passed on. Otherwise the non-generic ICloneable is
 * used, and any other type raises an exception.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Tortevio.Savable
{
    public static class ObjectExtensions
    {
        public static object Clone(this object obj, ISavable parent)
        {
            object result = null;
            if (obj == null)
            {
                result = null;
            }
            else
            {
                if (!isObject(obj))
                {
                    result = obj;
                }
                else
                {
                    Type type = obj.GetType();
                    var interfaces = type.GetInterfaces();
                    // Only the generic type definition is compared, so a type implementing
                    // ICloneable<X> matches for any X.
                    if (interfaces.Where(i => i.IsGenericType).Any(i => i.GetGenericTypeDefinition() == typeof(ICloneable<>)))
                    {
                        try
                        {
                            // The lookup needs a public Clone taking exactly one ISavable; if none
                            // is found or the call throws, the catch block below reports the
                            // failure.
                            result = type.GetMethod("Clone", new[] { typeof(ISavable) }).Invoke(obj, new object[] { parent });
                        }
                        catch (Exception e)
                        {
                            // Describes every public method named Clone with its declaring type,
                            // return type and module, and wraps the original exception, so the
                            // message shows which overloads were there.
                            var cloneMethods = type.GetMethods().Where(t => t.Name == "Clone");
                            var sb = new StringBuilder();
                            foreach (var item in cloneMethods)
                            {
                                sb.AppendLine("Name: " + item.Name.ToString());
                                sb.AppendLine("DeclaringType: " + item.DeclaringType.ToString());
                                sb.AppendLine("MemberType: " + item.MemberType.ToString());
                                sb.AppendLine("ReflectedType: " + item.ReflectedType.ToString());
                                sb.AppendLine("MethodHandle: " + item.MethodHandle.ToString());
                                sb.AppendLine("Module: " + item.Module.ToString());
                                sb.AppendLine("ReturnType: " + item.ReturnType.ToString());
                                sb.AppendLine("ReturnParameter: " + item.ReturnParameter.ToString());
                                sb.AppendLine("");
                            }
                            throw new Exception("Error cloning " + sb.ToString(), e);
                        }
                    }
                    else if (interfaces.Any(i=>i==typeof(ICloneable)))
                    {
                        // The non-generic ICloneable.Clone takes no argument, so the parent is not
                        // passed to this copy.
                        result = ((ICloneable)obj).Clone();
                    }
                    else
                    {
                        throw new Exception("Error cloning type " + type.ToString());
                    }
                }
            }
            return result;
        }
        private static bool isObject(object oVariable)
        {
            if (oVariable == null) return false;
            return isObject(oVariable.GetType());
        }
        /// <summary>
        /// Classifies by TypeCode: the listed codes are plain values returned unchanged by Clone,
        /// while Object and DBNull fall to the default and count as objects. An enum reports its
        /// underlying integer code, so it is treated as a plain value.
        /// </summary>
        private static bool isObject(Type oType)
        {
            switch (Type.GetTypeCode(oType))
            {
                case TypeCode.Boolean:  return false;
                case TypeCode.Char:     return false;
                case TypeCode.SByte:    return false;
                case TypeCode.Byte:     return false;
                case TypeCode.Int16:    return false;
                case TypeCode.UInt16:   return false;
                case TypeCode.Int32:    return false;
                case TypeCode.UInt32:   return false;
                case TypeCode.Int64:    return false;
                case TypeCode.UInt64:   return false;
                case TypeCode.Single:   return false;
                case TypeCode.Double:   return false;
                case TypeCode.Decimal:  return false;
                case TypeCode.DateTime: return false;
                case TypeCode.String:   return false;
                default:                return true;
            }
        }
    }
}
