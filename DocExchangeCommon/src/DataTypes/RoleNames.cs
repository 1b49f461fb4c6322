/*
 * Declares three role names with implicit values 0, 1 and 2.
 */
namespace DocExchange.Common.DataTypes
{
    /// <summary>
    /// Роли
    /// </summary>
    public enum RoleNames
    {
        superAdmin,
        admin,
        user
    }
}
