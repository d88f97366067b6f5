/*
 * Contract for a worker: a haul function plus an abort-flag setter.
 */
namespace StdLib.Sys
{
    public interface IWorkerHaul
    {
        void HaulWorkerFunction();
        void SetAbortFlag( bool bFlag );
    }
}
