using System;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Representa um agendador de tarefas que calcula o
    /// próximo momento em que uma ação deverá ser executada,
    /// a partir de uma regra definida (minuto, hora, dia, etc).
    /// </summary>
    public sealed class Scheduler
    {
        /// <summary>
        /// Moves a due date one period ahead; Next applies it at most once per call.
        /// </summary>
        private readonly Func<DateTime, DateTime> _calculateNextFunction;
        private DateTime _dueDate;

        private Scheduler(DateTime dueDate, Func<DateTime, DateTime> calculateNextFunction)
        {
            _dueDate = dueDate;
            _calculateNextFunction = calculateNextFunction;
        }

        #region Suporte a horas
        private static DateTime Minutely(DateTime date) => date.AddMinutes(1);
        private static DateTime Hourly(DateTime date) => date.AddHours(1);
        #endregion

        #region Suporte a dias
        private static DateTime Daily(DateTime date) => date.AddDays(1);
        private static DateTime Weekly(DateTime date) => date.AddDays(7);
        /// <summary>
        /// AddMonths clamps to the month's last day, so a date on the 31st drifts: Jan 31 becomes
        /// Feb 28, then Mar 28.
        /// </summary>
        private static DateTime Monthly(DateTime date) => date.AddMonths(1);
        #endregion

        #region Scheduler criation
        /// <summary>
        /// Cria um agendamento que será executado a cada minuto.
        /// </summary>
        /// <returns>Um agendamento do tipo <see cref="Scheduler"/>.</returns>
        public static Scheduler Minutely()
        {
            // Starts at the current minute with seconds cut off, which is usually already past, so
            // the first Next moves it one minute on.
            var now = DateTime.Now;
            return new Scheduler(
                now.Add(new TimeSpan(0, 0, 0, -now.Second, -now.Millisecond)),
                Minutely
            );
        }

        /// <summary>
        /// Cria um agendamento que será executado a cada hora.
        /// </summary>
        /// <param name="minute">Minuto em que será agendada a execução.</param>
        /// <returns>Um agendamento do tipo <see cref="Scheduler"/>.</returns>
        public static Scheduler Hourly(byte minute)
        {
            var now = DateTime.Now;
            // The first due date can be behind now: at 10:40 with minute 15 it is 10:15, and Next
            // moves it to 11:15.
            return new Scheduler(
                now.Add(new TimeSpan(0, 0, minute - now.Minute, -now.Second, -now.Millisecond)),
                Hourly
            );
        }

        /// <summary>
        /// Cria um agendamento que será executado a cada dia.
        /// </summary>
        /// <param name="hour">Hora em que será agendada a execução</param>
        /// <param name="minute">Minuto em que será agendada a execução.</param>
        /// <returns>Um agendamento do tipo <see cref="Scheduler"/>.</returns>
        public static Scheduler Daily(byte hour, byte minute)
        {
            // Based on midnight today; hours above 23 or minutes above 59 roll into later hours or
            // days instead of failing.
            var now = DateTime.Now.Date;
            return new Scheduler(
                now.Add(new TimeSpan(hour, minute, 0)),
                Daily
            );
        }

        /// <summary>
        /// Cria um agendamento que será executado a cada semana.
        /// </summary>
        /// <param name="dayofWeek">Dia da semana em que será agendada a execução.</param>
        /// <param name="hour">Hora em que será agendada a execução.</param>
        /// <param name="minute">Minuto em que será agendada a execução.</param>
        /// <returns>Um agendamento do tipo <see cref="Scheduler"/>.</returns>
        public static Scheduler Weekly(DayOfWeek dayofWeek, byte hour, byte minute)
        {
            // The day offset can be negative, so the first due date may lie up to six days back.
            var now = DateTime.Now;
            return new Scheduler(
                now.Add(new TimeSpan((int)dayofWeek - (int)now.DayOfWeek, hour - now.Hour, minute - now.Minute, -now.Second, -now.Millisecond)),
                Weekly
            );
        }

        /// <summary>
        /// Cria um agendamento que será executado a cada mês.
        /// </summary>
        /// <param name="day">Dia do mês em que será agendada a execução.</param>
        /// <param name="hour">Hora em que será agendada a execução.</param>
        /// <param name="minute">Minuto em que será agendada a execução.</param>
        /// <returns>Um agendamento do tipo <see cref="Scheduler"/>.</returns>
        public static Scheduler Monthly(byte day, byte hour, byte minute)
        {
            // Offset counted in days from today: on April 10 with day 31 the first date is 21 days
            // on, May 1.
            var now = DateTime.Now;
            return new Scheduler(
                now.Add(new TimeSpan(day - now.Day, hour - now.Hour, minute - now.Minute, -now.Second, -now.Millisecond)),
                Monthly
            );
        }
        #endregion

        /// <summary>
        /// Calcula a próxima data de agendamento de execução.
        /// </summary>
        /// <returns>A próxima data de agendamento de execução.</returns>
        public DateTime Next()
        {
            // Advances a single period per call, so a date more than one period old is still in
            // the past afterwards.
            if (_dueDate < DateTime.Now)
            {
                _dueDate = _calculateNextFunction(_dueDate);
            }
            return _dueDate;
        }

        /// <summary>
        /// Calcula o intervalo de tempo restante
        /// entre o horário de agora e a próxima data
        /// agendada de execução.
        /// </summary>
        /// <returns>Intervalo de tempo restante até a próxima execução agendada.</returns>
        public TimeSpan Due()
        {
            var due = new TimeSpan();
            do
            {
                // Loops because Next steps only one period each time; a start several periods back
                // needs several rounds.
                due = Next() - DateTime.Now;
            } while (due <= TimeSpan.Zero);
            return due;
        }
    }
}
