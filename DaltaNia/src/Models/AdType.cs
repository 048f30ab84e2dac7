/*
 * Kinds of advert passed to OpenAdvert; a couplet yields two units.
 */
namespace DaltaNia.Models
{
    public enum AdType
    {
        Couplet,
        Exit,
        Reward
    }
}
