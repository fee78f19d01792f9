// Stand-in for CommunityToolkit.Maui's UseMauiCommunityToolkit.
namespace CommunityToolkit.Maui;

public static class AppHostBuilderExtensions
{
    // The real call registers the toolkit's handlers and services; the stand-in's toast and markup need no setup.
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
