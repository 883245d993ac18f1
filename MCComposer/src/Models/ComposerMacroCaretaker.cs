/*
 * Keeps the macro snapshots for undo and redo on two stacks created with capacity five. The
 * constructor seeds the undo stack with an empty-macro snapshot. The snapshot currently shown sits
 * on top of whichever stack the last call pushed to, and the two first-flags say whether the next
 * undo or redo must first move that snapshot across.
 */
using System.Collections.ObjectModel;

namespace MCComposer.Models
{
  public class ComposerMacroCaretaker
  {
    private const int i32CMaxElements = 5;

    private bool _bFirstUndo;
    private bool _bFirstRedo;
    private RoundStack<ComposerMacroMemento> _undoList;
    private RoundStack<ComposerMacroMemento> _redoList;

    private bool _bFirstOperation;

    public ComposerMacroCaretaker()
    {
            _undoList = new RoundStack<ComposerMacroMemento>(i32CMaxElements);
            _redoList = new RoundStack<ComposerMacroMemento>(i32CMaxElements);

            _bFirstUndo = true;
      _bFirstRedo = true;

            ComposerMacroMemento memento = new ComposerMacroMemento(new ObservableCollection<IComposerFunction>());
            _undoList.Push(memento);

      _bFirstOperation = true;
    }

    public int UndoSize
    {
      get
      {
        // The baseline snapshot pushed by the constructor is not counted until the first
        // AddUndoMemento.
        if( _bFirstOperation )
        {
          return 0;
        }
        return _undoList.Count;
      }
    }
        public int RedoSize
    {
            get
            {
                return _redoList.Count;
        }
    }

    public RoundStack<ComposerMacroMemento> RedoList
    {
      get
      {
        return _redoList;
      }
    }

    public RoundStack<ComposerMacroMemento> UndoList
    {
      get
      {
        return _undoList;
      }
    }

    public void AddUndoMemento(ComposerMacroMemento memento)
        {
      if(_bFirstOperation)
      {
        _bFirstOperation = false;
         }

      // After an undo, the current snapshot sits on the redo stack, so it is moved back under the
      // new one before the redo history is dropped.
      if(! _bFirstUndo )
      {
        _undoList.Push(_redoList.Pop());
        _redoList.Clear();
      }

            _undoList.Push(memento);

      _bFirstUndo = true; 
      _bFirstRedo = true;
    }

    public ComposerMacroMemento GetUndoMemento()
        {
      //This first and additional boolean is needed due to the mechanism used in the Undo and Redo behaviors
      if(_bFirstUndo)
      {
        // Example: undo holds [E, A, B]. B moves to redo, then A is popped, pushed onto redo and
        // returned, leaving undo [E] and redo [B, A].
        _redoList.Push(_undoList.Pop());
        _bFirstUndo = false;
        _bFirstRedo = true;
      }

      ComposerMacroMemento memento = null;

            if (_undoList.Count > 0)
            {
        memento = _undoList.Pop();
                _redoList.Push(memento);
            }

      return memento;
        }

    public ComposerMacroMemento GetRedoMemento()
        {
      //This first and additional boolean is needed due to the mechanism used in the Undo and Redo behaviors
      if(_bFirstRedo)
      {
        // This mirrors the undo case. From undo [E] and redo [B, A], A returns to undo, then B is
        // popped, pushed onto undo and returned.
        _undoList.Push(_redoList.Pop());
        _bFirstRedo = false;
        _bFirstUndo = true;
      }

                ComposerMacroMemento memento = null;
            if (_redoList.Count > 0)
            {
        memento = _redoList.Pop();
                _undoList.Push(memento);
            }

      return memento;
    }

    public void ClearMemory()
        {
      _undoList.Clear();
            _redoList.Clear();

            _bFirstUndo = true;
      _bFirstRedo = true;

      _bFirstOperation = true;
        }
  }
}
