/*
 * School levels numbered from University at 0 to GradeSchool at 3.
 */
namespace SpaceBuilder.Common
{
    public enum SchoolTypes
    {
        University=0,
        SeniorHighSchool=1,
        JuniorHighSchool=2,
        GradeSchool=3
    }

}
