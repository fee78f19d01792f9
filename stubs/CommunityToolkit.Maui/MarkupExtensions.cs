// Stand-in for CommunityToolkit.Maui.Markup's element extensions: the ones MainPage chains (LayoutFlags, LayoutBounds, Center, Padding).
using Microsoft.Maui.Layouts;

namespace CommunityToolkit.Maui.Markup;

public static class MarkupExtensions
{
    public static T LayoutFlags<T>(this T bindable, AbsoluteLayoutFlags flags) where T : BindableObject
    {
        AbsoluteLayout.SetLayoutFlags(bindable, flags);
        return bindable;
    }

    public static T LayoutBounds<T>(this T bindable, double x, double y, double width, double height) where T : BindableObject
    {
        AbsoluteLayout.SetLayoutBounds(bindable, new Rect(x, y, width, height));
        return bindable;
    }

    public static T Center<T>(this T view) where T : View
    {
        view.HorizontalOptions = LayoutOptions.Center;
        view.VerticalOptions = LayoutOptions.Center;
        return view;
    }

    // MAUI's padding elements (Label, Button, Layout, ContentView, …) share one PaddingProperty, which Label exposes.
    public static T Padding<T>(this T element, Thickness padding) where T : BindableObject, IPadding
    {
        element.SetValue(Label.PaddingProperty, padding);
        return element;
    }
}
