/*
 * Turns every element of a sequence into a new T by calling CastObject.Cast on it through
 * reflection, and returns the results as a list in input order.
 */
using WelmeRel.Directory.Service.view;
using System;
using System.Collections.Generic;
namespace WelmeRel.Directory.Service{
 public static class CastList
 {
     public static List<T> Cast<T>(this IEnumerable<object> myObj)
     {
         List<T> x = new List<T>();
         Type target = typeof(T);
         foreach (var item in myObj)
         {
             var method = typeof(CastObject).GetMethod("Cast");
             method = method.MakeGenericMethod(target);
             x.Add((T)method.Invoke(null, new object[] { item }));

         }
         return x;
     }

 }
}
