using System;

namespace JALRAVIO.Core.UserPrivilege
{
    /// <summary>
    /// User groups, lowest first.
    /// </summary>
    public enum UserGroup
    {
        Operator,
        Engineer,
        Administrator,
        Owner
    }

    /// <summary>
    /// Hides a property from a property grid for users below the given group. A grid filters with
    /// BrowsableAttributes = { Browsable(true), PrivilegeBrowsable(viewer's group) }; a property
    /// without the attribute counts as Default, the lowest group. Mono's PropertyGrid drops a
    /// BrowsableAttributes assignment made before the property was first read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrivilegeBrowsableAttribute : Attribute
    {
        public static readonly PrivilegeBrowsableAttribute Default = new PrivilegeBrowsableAttribute(UserGroup.Operator);

        public PrivilegeBrowsableAttribute(UserGroup userGroup)
        {
            UserGroup = userGroup;
        }

        public UserGroup UserGroup { get; }

        /// <summary>
        /// Called on the viewer's attribute with the property's: true when the property's group is
        /// not above the viewer's.
        /// </summary>
        public override bool Match(object obj)
        {
            return obj is PrivilegeBrowsableAttribute property && property.UserGroup <= UserGroup;
        }
    }
}
