namespace ObroRia.Models.Achievements
{
    /// <summary>
    /// An entry of the achievements filter: its label and the filter it applies.
    /// </summary>
    public class FilterItem
    {
        public string Name { get; }

        public AchievementFilterType Type { get; }

        public FilterItem(string name, AchievementFilterType type)
        {
            Name = name;
            Type = type;
        }

        public override string ToString() => Name;
    }
}
