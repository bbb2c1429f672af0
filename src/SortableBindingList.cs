using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Emit;

namespace Tiger.Common
{
}
