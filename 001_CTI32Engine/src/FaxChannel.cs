using SRLLib;

namespace CTI32Engine
{
}
