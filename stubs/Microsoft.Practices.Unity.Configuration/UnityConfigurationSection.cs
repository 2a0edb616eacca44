// Stand-in for Unity's configuration package (Unity.Configuration, not served here): reads
// <container><register type="..." mapTo="..." /></container> and registers each mapping in the real Unity 5 container.
using System;
using System.Configuration;
using Unity;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// A configuration section holding one container's type mappings.
    /// </summary>
    public class UnityConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Gets the container's registrations.
        /// </summary>
        [ConfigurationProperty("container")]
        public ContainerElement Container => (ContainerElement)this["container"];
    }

    /// <summary>
    /// The <c>container</c> element: a list of <c>register</c> elements.
    /// </summary>
    public class ContainerElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the registrations.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public RegisterElementCollection Registrations => (RegisterElementCollection)this[string.Empty];
    }

    /// <summary>
    /// The <c>register</c> elements of a container.
    /// </summary>
    [ConfigurationCollection(typeof(RegisterElement), AddItemName = "register")]
    public class RegisterElementCollection : ConfigurationElementCollection
    {
        /// <inheritdoc/>
        protected override ConfigurationElement CreateNewElement() => new RegisterElement();

        /// <inheritdoc/>
        protected override object GetElementKey(ConfigurationElement element) => ((RegisterElement)element).TypeName;
    }

    /// <summary>
    /// One mapping: <c>type</c> is resolved to <c>mapTo</c> (assembly-qualified type names).
    /// </summary>
    public class RegisterElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the type that is asked for.
        /// </summary>
        [ConfigurationProperty("type", IsRequired = true)]
        public string TypeName => (string)this["type"];

        /// <summary>
        /// Gets the type that is built for it.
        /// </summary>
        [ConfigurationProperty("mapTo", IsRequired = true)]
        public string MapTo => (string)this["mapTo"];
    }

    /// <summary>
    /// Loads a <see cref="UnityConfigurationSection"/> into a container.
    /// </summary>
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Registers each mapping of <paramref name="section"/> in <paramref name="container"/>.
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container, UnityConfigurationSection section)
        {
            foreach (RegisterElement registration in section.Container.Registrations)
            {
                container.RegisterType(Type.GetType(registration.TypeName, true), Type.GetType(registration.MapTo, true));
            }

            return container;
        }
    }
}
