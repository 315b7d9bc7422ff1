/*
 * Holds one public static task count, starting at 200, which any code may reassign.
 */
namespace Umbrella.PF.Control.LightSolution
{
    public struct SendTaskNum
    {
        /// <summary>
        /// 最大並列タスク数
        /// </summary>
        static public int MaxParatask = 200;
    }

}
