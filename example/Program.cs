using RainierCompendium;

// Usage: dotnet run --project example -- COMPENDIUM_FILE REFERENCE_FILE...
var compendium = CompendiumUtils.LoadCompendiumFromFile(args[0]);
for (int i = 1; i < args.Length; i++)
{
    compendium = CompendiumUtils.UpdateCompendiumFromFile(args[i], compendium);
}
CompendiumUtils.SaveCompendium(args[0], compendium, true);
