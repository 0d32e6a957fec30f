/*
 * Adds a third, neutral button label and a result callback to the dialog confirm settings. Its
 * setters return the same instance so calls can be chained.
 */
using Acr.UserDialogs;
using System;

namespace Elvinia.Tickets.Services
{
    public class ConfirmNeutralConfig : ConfirmConfig
    {
        public static string DefaultNeutralText { get; set; } = "Neutral";

        public string NeutralText { get; set; } = DefaultNeutralText;

        /// <summary>
        /// Declared with new, so code holding this object as a ConfirmConfig reads the base
        /// OnAction, not this one.
        /// </summary>
        public new Action<ConfirmResult> OnAction { get; set; }

        public ConfirmConfig SetAction(Action<ConfirmResult> action)
        {
            OnAction = action;
            return this;
        }

        public ConfirmConfig SetNeutralText(string text)
        {
            NeutralText = text;
            return this;
        }
    }
}
