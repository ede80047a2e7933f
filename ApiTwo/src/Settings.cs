/*
 * Holds the database connection string, which defaults to empty.
 */
namespace ApiTwo;

public class Settings
{
    public string DatabaseConnection { get; set; } = "";
}
