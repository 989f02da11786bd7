/*
 * Makes TAbstract look like TBase to the component model: the reflection type and created
 * instances for TAbstract become TBase, and every other type is passed through.
 */
using System;
using System.ComponentModel;

namespace DRAVEVIO.MainApp.Options
{
    public class AbstractControlDescriptionProvider<TAbstract, TBase> : TypeDescriptionProvider
    {
        /// <summary>
        /// Wraps the provider already registered for TAbstract, so any request not overridden here
        /// is answered as before.
        /// </summary>
        public AbstractControlDescriptionProvider()
            : base(TypeDescriptor.GetProvider(typeof(TAbstract)))
        { }

        public override Type GetReflectionType(Type objectType, object instance)
        {
            if (objectType == typeof(TAbstract))
                return typeof(TBase);
            return base.GetReflectionType(objectType, instance);
        }

        public override object CreateInstance(IServiceProvider provider, Type objectType, Type[] argTypes, object[] args)
        {
            if (objectType == typeof(TAbstract))
                return base.CreateInstance(provider, typeof(TBase), argTypes, args);
            return base.CreateInstance(provider, objectType, argTypes, args);
        }
    }
}
