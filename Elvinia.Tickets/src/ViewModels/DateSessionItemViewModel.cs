/*
 * Groups cinema session view models under one date.
 */
using System;
using System.Collections.Generic;

namespace Elvinia.Tickets.ViewModels
{
  public class DateSessionItemViewModel
  {
    public DateTime Date { get; set; }
    public List<CinemaSessionItemViewModel> Sessions { get; set; }
  }
}
