/*
 * Coordinates copying settings from one channel to another: each CopyPasteClass wraps a channel's
 * input or output side, and the coordinator listens for changes to its CopyCandidate flag. Marking
 * one item as the source clears every other candidate, lets items on other channels paste from
 * that channel and blocks pasting on the same channel. When no candidate remains, pasting is
 * switched off everywhere. Paste then copies control point values by position from the source
 * channel.
 */
using System.Collections.Generic;
using TomUtils;
using System.ComponentModel;


namespace BriteNo.Digitool
{
  public class CopyPasteCoordinator  : TomsPropertyChangedBase
  {
    private List<CopyPasteClass> ManagedItems = new List<CopyPasteClass>();
    

    public void AddItemToManage(CopyPasteClass item)
    {
      ManagedItems.Add(item);
      item.PropertyChanged += new PropertyChangedEventHandler(ItemPropertyChanged);
    }
    

    public void ClearManagedItems()
    {
      foreach (var item in ManagedItems)
      {
        // Removal works with a new delegate instance because delegates for the same method and
        // target compare equal.
        item.PropertyChanged -= new PropertyChangedEventHandler(ItemPropertyChanged);
      }
      ManagedItems.Clear();
    }

    private void CopyStateChanged(CopyPasteClass cp)
    {
      var value = cp.CopyCandidate;
      var channel = cp.asscociatedChannel;

      if (value)
      {
        foreach (var item in ManagedItems)
        {
          if (item.asscociatedChannel == channel)
          {
            item.CanPaste = false;
          }
          else
          {
            // Clearing another candidate re-enters CopyStateChanged through its event, but the
            // item just marked is still a candidate, so that nested call leaves CanPaste alone.
            item.CopyCandidate = false;
            item.CanPaste = true;
            item.PasteFrom = channel;
          }
        }
      }
      else
      {
        // Runs only when an item is unmarked; CanPaste is cleared on every item only if no
        // candidate is left.
        bool canSave = false;

        foreach (var item in ManagedItems)
        {
          if (item.CopyCandidate)
          {
            canSave = true;
          }
        }

        if (!canSave)
        {
          foreach (var item in ManagedItems)
          {
            item.CanPaste = false;
          }
        }
      }
    }

    private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var item = sender as CopyPasteClass;
      if(e.PropertyName == "CopyCandidate")
      {
        CopyStateChanged(item);
      }
    }
  }


  public class CopyPasteClass : TomsPropertyChangedBase
  {   
    public enum InOutType
    {
      In,
      Out
    }

    private InOutType inOut;
    private bool _copyCandidate;
    public readonly Channel asscociatedChannel;
   
    public CopyPasteClass(InOutType inOut, Channel channel)
    {

      this.inOut = inOut;
      this.asscociatedChannel = channel;
    }

    public bool CopyCandidate
    {
      get { return _copyCandidate; }
      set
      {
        // Raising only on a real change keeps the coordinator's nested updates from repeating.
        if(value != _copyCandidate)
        {
          _copyCandidate = value;
          OnPropertyChanged("CopyCandidate");
        }
      }
    }

    private bool _canPaste;
    public bool CanPaste
    {
      get { return _canPaste; }
      set
      {
        if(value != _canPaste)
        {
          _canPaste = value;
          OnPropertyChanged("CanPaste");
        }
      }
    }

    public Channel PasteFrom { get; set; }


    public void Paste()
    {
      // Copies by index through the Value setters, so each copied value is also written to the
      // target's commands. PasteFrom must be set, and the target's list must have at least as many
      // entries as the source's; the input side also copies the gate bypass.
      if(inOut == InOutType.In)
      {
        for (int i = 0; i < PasteFrom.ControlPointsInput.Count; i++)
        {
          asscociatedChannel.ControlPointsInput[i].Value = PasteFrom.ControlPointsInput[i].Value;
        }
        asscociatedChannel.Gate.Bypass.Value = PasteFrom.Gate.Bypass.Value;
      }
      else
      {
        for (int i = 0; i < PasteFrom.ControlPointsOutput.Count; i++)
        {
          asscociatedChannel.ControlPointsOutput[i].Value = PasteFrom.ControlPointsOutput[i].Value;
        }
      }
    }
  }
}
