/*
 * Stand-in: an empty assembly named WpfAnimatedGif. The updater (005) embeds WpfAnimatedGif.dll and
 * writes it out at start, exiting without it, but nothing calls into it, and NuGet does not serve
 * that library here; this empty assembly lets the updater build and start.
 */
namespace WpfAnimatedGif
{
}
