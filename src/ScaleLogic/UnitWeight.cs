/*
 * The weight unit the scale's readings are taken to be in.
 */
namespace Get.Front.DalmeNix.ScaleLogic
{
    public enum UnitWeight
    {
        None,
        Kg,
        Gr
    }
}
