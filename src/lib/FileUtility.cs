// SceneLoader imports this namespace; no line of the project calls into it yet.
namespace lib.FileUtility
{
}
