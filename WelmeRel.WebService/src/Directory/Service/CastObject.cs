/*
 * Builds a new T from any object by copying the values of public properties whose names appear on
 * both types. When a value cannot be assigned directly, the value is converted by calling Cast
 * again for the target property's type. CastList calls it for each element of a sequence.
 */
using WelmeRel.Directory.Service.view;
using System;
using System.Collections.Generic;
using System.Linq;
namespace WelmeRel.Directory.Service{
public static class CastObject
{
    public static T Cast<T>(this object myobj) where T:class
    {
        try
        {
            Type objectType = myobj.GetType();
            Type target = typeof(T);
            // Activator creates T with its public parameterless constructor, so T must have one.
            var x = Activator.CreateInstance(target, false) as T;
            var z = from source in objectType.GetMembers().ToList()
                        where source.MemberType == System.Reflection.MemberTypes.Property
                        select source;
            var d = from source in target.GetMembers().ToList()
                            where source.MemberType == System.Reflection.MemberTypes.Property
                            select source;
            // Keeps only the target properties whose name also exists on the source; properties
            // found on one side alone are ignored.
            List<System.Reflection.MemberInfo> members = d.Where(memberInfo => z.Select(c => c.Name)
               .ToList().Contains(memberInfo.Name)).ToList();
            //ตรวจสอบ Property ใน Class และนำกลับไปใช้
            foreach (System.Reflection.MemberInfo memberInfo in members)
            {
                System.Reflection.PropertyInfo propertyInfo = typeof(T).GetProperty(memberInfo.Name);
                var value = myobj.GetType().GetProperty(memberInfo.Name).GetValue(myobj, null);
                try
                {
                    // A direct assignment works when the source value already fits the property
                    // type, or is null for a reference type.
                    propertyInfo.SetValue(x, value, null);
                }
                catch
                {
                    // On a failed assignment, Cast is closed over the property's type and run on
                    // the value, so a nested object becomes an instance of the target's type
                    // before it is set.
                    var method = typeof(CastObject).GetMethod("Cast");
                    method = method.MakeGenericMethod(propertyInfo.PropertyType);
                    propertyInfo.SetValue(x, method.Invoke(null, new object[] { value}), null);
                }
               
            }
            //Return Data
            return x;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
}

}
