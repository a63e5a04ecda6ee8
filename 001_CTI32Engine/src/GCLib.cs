using static CTI32Engine.SRLLib;

namespace CTI32Engine
{
}
