/*
 * Gender and orientation filter choices, each group with an option for all.
 */
namespace alvaza.Enums
{
    public enum GenderAndOrientationFilters
    {
        Male,
        Female,
        AllGenders,
        Straight,
        Gay,
        Bi,
        AllOrientations
    }
}
