namespace SpaceBuilder.Common
{
    /// <summary>
    /// Whether an account belongs to a person or to a company. Stored as its number.
    /// </summary>
    public enum UserTypes
    {
        Person = 1,
        Company = 2
    }
}
