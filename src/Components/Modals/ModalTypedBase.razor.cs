using Microsoft.AspNetCore.Components;
using Elvavex.Helpers;
#nullable disable

namespace Elvavex.BlazorAdmin.Components.Modals
{
    /// <summary>
    /// Implementuje metody pro jednoduchou verzi zadání modálního okna s jedí hodnotou
    /// </summary>
    /// <typeparam name="T">Datový typ zadávané hodnoty</typeparam>
    public abstract class ModalTypedBase<T> : ComponentBase
    {
        /// <summary>
        /// Vstupní hodnota
        /// </summary>
        [Parameter]
        public T Model { get; set; } = default!;

        /// <summary>
        /// Událost po změně hodnoty
        /// </summary>
        [Parameter]
        public Action<T>? OnChange { get; set; }

        /// <summary>
        /// Nastaví hodnotu proměnné
        /// </summary>
        /// <param name="value">Nová hodnota</param>
        /// <param name="emptyStringNull">Prázdný text rovnou bere jako null hodnotu</param>
        protected void setModelValue(object? value, bool emptyStringNull = false)
        {

            // A null value, or an empty string when requested, resets Model to default without
            // calling OnChange.
            if (value == null || (emptyStringNull && string.IsNullOrEmpty(value.ToString())))
            {
                Model = default(T)!;
            }
            else
            {
                // The value is converted to T first, so OnChange always receives the typed Model.
                Model = (T)ReflectionHelper.ChangeType(value, typeof(T))!;
                if (OnChange != null) OnChange(Model);
            }
        }

        /// <summary>
        /// Řetězcová reprezentace pro textové vstupy
        /// </summary>
        protected string? modelAsString
        {
            get => Model?.ToString();
            // Text inputs treat an empty string as null.
            set => setModelValue(value, true);
        }

        /// <summary>
        /// Řetězcová reprezentace pro DateTime vstupy
        /// </summary>
        protected DateTime? modelAsDateTime
        {
            // The cast through object only succeeds when T is DateTime or DateTime?; with a null
            // Model it yields null.
            get => (DateTime?)(object?)Model;
            set => setModelValue(value);
        }
    }
}
