// NewlyCreatedDialog が using する名前空間。中で使われる型は無い
namespace ResourceManager.Log.Utility
{
}
