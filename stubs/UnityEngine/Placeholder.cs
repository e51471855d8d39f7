// Stand-in for the engine: placeholder so the project builds.
namespace UnityEngine { }
