/*
 * Base for class components: SetPropsOnInstance calls the subclass's public SetProps method with
 * the props array, resolving it by reflection once per type through a shared cache.
 */
using ALBELOR.Sys;
using System;
using System.Reflection;

namespace ALBELOR.UI.React
{
    public abstract class Component
    {
        public abstract VNode Render();

        MethodInfo SetPropMethod;
        internal void SetPropsOnInstance(object[] props)
        {   
            // The method is taken from the per-type cache the first time and then kept in the
            // instance field; a failed lookup throws.
            if ((SetPropMethod == null) && !SetPropsCache.TryGetValue(GetType(), out SetPropMethod))
                throw new Exception("cannot get cached version for setpropmethod");

            SetPropMethod.Invoke(this, props);
        }

        static Cache<Type, MethodInfo> SetPropsCache = new Cache<Type, MethodInfo>(
            type => type.GetMethod("SetProps")
            );
    }
}
