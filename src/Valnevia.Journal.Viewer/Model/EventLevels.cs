namespace Valnevia.Journal.Viewer.Model
{
    /// <summary>
    /// Уровень (важность) события; имя служит ключом строки ресурсов.
    /// </summary>
    public enum EventLevels
    {
        Information, Warning, Error, Critical
    }
}
