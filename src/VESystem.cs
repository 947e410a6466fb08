// The namespace the quick-view panel files import (using VESystem;); it holds no types of its own.
namespace VESystem
{
}
