// The namespace the tour-step and fader files import (using Scripted;); it holds no types of its own.
namespace Scripted
{
}
