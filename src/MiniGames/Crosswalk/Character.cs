namespace MiniGames.Crosswalk
{
    /// <summary>
    /// The characters CharacterFactory has a prefab for, in the order of its fields.
    /// </summary>
    public enum Character
    {
        Masha,
        Sasha,
        Mama,
        Papa,
        Driver,
        Firefighter,
        Doctor,
        Policeman,
        Cook,
        Builder,
        Seller
    }
}
