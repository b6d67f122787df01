/*
 * Names of the environments the application can run in.
 */
namespace SelfEvaluation
{
    public enum RuntimeEnvironment
    {
        Development,
        SysDev,
        SysDevTest,
        Coverage,
        Production,
        Live
    }
}
