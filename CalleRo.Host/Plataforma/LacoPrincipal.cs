// Stand-in for the phone's main (UI) thread: one thread that runs queued work in order, the
// thread Device.BeginInvokeOnMainThread, Device.StartTimer and awaited UI code come back to.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CalleRo.Host.Plataforma
{
    public sealed class LacoPrincipal : SynchronizationContext
    {
        readonly BlockingCollection<(Action acao, bool atividade)> fila = new BlockingCollection<(Action, bool)>();
        readonly Stopwatch relogio = Stopwatch.StartNew();
        readonly Thread thread;
        int pendentes;
        long ultimaAtividade;

        /// <summary>Raised on the loop thread when a queued piece of work throws.</summary>
        public event Action<Exception> ErroNaoTratado;

        /// <summary>Raised on the loop thread after each piece of work.</summary>
        public event Action AposExecutar;

        public LacoPrincipal()
        {
            thread = new Thread(Rodar) { IsBackground = true, Name = "CalleRo main thread" };
            thread.Start();
        }

        public bool NaThreadPrincipal => Thread.CurrentThread == thread;

        void Rodar()
        {
            SetSynchronizationContext(this);
            foreach (var (acao, atividade) in fila.GetConsumingEnumerable())
            {
                try
                {
                    acao();
                }
                catch (Exception ex)
                {
                    ErroNaoTratado?.Invoke(ex);
                }
                try
                {
                    AposExecutar?.Invoke();
                }
                catch (Exception ex)
                {
                    ErroNaoTratado?.Invoke(ex);
                }
                if (!atividade)
                    continue;
                Interlocked.Exchange(ref ultimaAtividade, relogio.ElapsedMilliseconds);
                Interlocked.Decrement(ref pendentes);
            }
        }

        public void Postar(Action acao)
        {
            Interlocked.Increment(ref pendentes);
            fila.Add((acao, true));
        }

        /// <summary>
        /// Queues an animation frame: it runs like any work, but a screen that only animates counts as
        /// idle for <see cref="AguardarOcioso"/> (pages left spinning would otherwise keep it busy for ever).
        /// </summary>
        public void PostarQuadro(Action acao) => fila.Add((acao, false));

        public override void Post(SendOrPostCallback d, object state) => Postar(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invocar(() => { d(state); return true; });

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the loop thread and returns its result (exceptions rethrown).</summary>
        public T Invocar<T>(Func<T> funcao)
        {
            if (NaThreadPrincipal)
                return funcao();

            var resultado = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Postar(() =>
            {
                try { resultado.SetResult(funcao()); }
                catch (Exception ex) { resultado.SetException(ex); }
            });
            return resultado.Task.GetAwaiter().GetResult();
        }

        public void Invocar(Action acao) => Invocar(() => { acao(); return true; });

        /// <summary>
        /// Waits (off the loop thread) until nothing has been queued or run for <paramref name="calma"/>,
        /// or until <paramref name="maximo"/> has passed.
        /// </summary>
        public void AguardarOcioso(TimeSpan calma, TimeSpan maximo)
        {
            var fim = relogio.Elapsed + maximo;
            while (relogio.Elapsed < fim)
            {
                if (Volatile.Read(ref pendentes) == 0
                    && ThreadPool.PendingWorkItemCount == 0
                    && relogio.ElapsedMilliseconds - Interlocked.Read(ref ultimaAtividade) >= calma.TotalMilliseconds)
                    return;
                Thread.Sleep(20);
            }
        }
    }
}
