/*
 * Contracts giving simulation code a population count, a router and a model.
 */
namespace Prisarix.Core
{
    public interface Context
    {
        double People { get; }
        Router Router { get; }
    }

    public interface PrisarixContext : Context
    {
        PrisarixModel Model { get; }
    }
}
