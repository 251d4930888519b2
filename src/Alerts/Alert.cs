using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Alerts
{
    /// <summary>
    /// A price alert on one instrument: it fires once when the chosen field of the instrument's
    /// prices meets the condition against the value (Big: above it, BigEquals: at or above it,
    /// Small: below it, SmallEquals: at or below it), and then runs its actions.
    /// </summary>
    public class Alert : IDisposable
    {
        private readonly List<IAlertAction> _actions = new List<IAlertAction>();
        private bool _disposed;

        public Alert(string symbol, string symbolSfx, AlertableField field, AlertCondition condition, double value)
        {
            Symbol = symbol;
            SymbolSfx = symbolSfx;
            Field = field;
            Condition = condition;
            Value = value;
        }

        public string Symbol { get; private set; }

        public string SymbolSfx { get; private set; }

        public AlertableField Field { get; private set; }

        public AlertCondition Condition { get; private set; }

        /// <summary>
        /// The threshold, in the same units as the field: prices divided by the scale factor,
        /// relative change in percent.
        /// </summary>
        public double Value { get; private set; }

        /// <summary>
        /// The actions run, in order, when the alert fires. The alert disposes them.
        /// </summary>
        public IList<IAlertAction> Actions
        {
            get { return _actions; }
        }

        public bool IsTriggered { get; private set; }

        /// <summary>
        /// Raised after the actions have run.
        /// </summary>
        public event EventHandler Triggered;

        /// <summary>
        /// Checks the prices against the condition. Returns true only on the update that meets
        /// it first; a triggered or disposed alert is not checked again. A field with no value
        /// yet (NaN) never meets it.
        /// </summary>
        public bool Check(SimplePrices prices)
        {
            if (_disposed || IsTriggered || prices == null)
                return false;

            double fieldValue = GetFieldValue(prices);
            if (double.IsNaN(fieldValue))
                return false;

            bool met;
            switch (Condition)
            {
                case AlertCondition.Big:
                    met = fieldValue > Value;
                    break;
                case AlertCondition.BigEquals:
                    met = fieldValue >= Value;
                    break;
                case AlertCondition.Small:
                    met = fieldValue < Value;
                    break;
                case AlertCondition.SmallEquals:
                    met = fieldValue <= Value;
                    break;
                default:
                    met = false;
                    break;
            }

            if (met)
                IsTriggered = true;

            return met;
        }

        /// <summary>
        /// Runs every action for this alert and raises Triggered. An action that throws is logged
        /// and the others still run.
        /// </summary>
        public void Run()
        {
            if (_disposed)
                return;

            foreach (var action in _actions.ToArray())
            {
                try
                {
                    action.Run(this);
                }
                catch (Exception e)
                {
                    Logger.Log(LogLevel.Error, "Alert action failed for " + Symbol, e);
                }
            }

            Triggered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Prices are divided by the scale factor; the relative change is already a percentage.
        /// </summary>
        private double GetFieldValue(SimplePrices prices)
        {
            double scale = (double)prices.ScaleFactor;
            if (scale == 0)
                scale = 1;

            switch (Field)
            {
                case AlertableField.Bid:
                    return prices.Bid / scale;
                case AlertableField.Ask:
                    return prices.Ask / scale;
                case AlertableField.Last:
                    return prices.Last / scale;
                case AlertableField.NetChange:
                    return prices.NetChange / scale;
                case AlertableField.RelChange:
                    return prices.RelChange;
                default:
                    return double.NaN;
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            foreach (var action in _actions)
            {
                action.Dispose();
            }
            _actions.Clear();
            Triggered = null;
        }
    }
}
