/*
 * Observable model of one shape on a diagram canvas. Every property setter raises PropertyChanged
 * so that bound views refresh. The setters of Kind, Width, Height and IsLinear also announce the
 * computed properties that depend on them. The shape flags such as IsRectangle, and LengthMeters,
 * are worked out on each read rather than stored. CloneForPaste builds a shifted copy under a new
 * id for pasting.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IxneNia.Models.Diagrams;

public class DiagramItem : INotifyPropertyChanged
{
    public string? ItemId { get; set; }
    public string? TemplateId { get; set; }
    private ShapeKind _kind;
    /// <summary>
    /// Unlike the other setters, Kind returns early when the value is unchanged. Otherwise it
    /// raises notifications for Kind and all five shape flags, since each flag is computed from
    /// Kind.
    /// </summary>
    public ShapeKind Kind
    {
        get => _kind;
        set
        {
            if (_kind == value) return;
            _kind = value;
            OnPropertyChanged(nameof(Kind));
            OnPropertyChanged(nameof(IsRectangle));
            OnPropertyChanged(nameof(IsCircle));
            OnPropertyChanged(nameof(IsEllipse));
            OnPropertyChanged(nameof(IsTriangle));
            OnPropertyChanged(nameof(IsLine));
        }
    }

    public bool IsRectangle => Kind == ShapeKind.Rectangle;
    public bool IsCircle => Kind == ShapeKind.Circle;
    public bool IsEllipse => Kind == ShapeKind.Ellipse;
    public bool IsTriangle => Kind == ShapeKind.Triangle;
    public bool IsLine => Kind == ShapeKind.Line;

    private string _name;
    public string Name
    {
        get => _name;
        set { _name = value; OnPropertyChanged(nameof(Name)); }
    }

    private double _x;
    public double X
    {
        get => _x;
        set { _x = value; OnPropertyChanged(nameof(X)); }
    }

    private double _y;
    public double Y
    {
        get => _y;
        set { _y = value; OnPropertyChanged(nameof(Y)); }
    }


    private double _width;
    public double Width
    {
        get => _width;
        set
        {
            _width = value;
            OnPropertyChanged(nameof(Width));
            // LengthMeters reads Width, so it is announced again here; the Height and IsLinear
            // setters do the same.
            OnPropertyChanged(nameof(LengthMeters));
        }
    }

    private double _height;
    public double Height
    {
        get => _height;
        set
        {
            _height = value;
            OnPropertyChanged(nameof(Height));
            OnPropertyChanged(nameof(LengthMeters));
        }
    }

    private string _fillHex;
    public string FillHex
    {
        get => _fillHex;
        set { _fillHex = value; OnPropertyChanged(nameof(FillHex)); }
    }

    private string _strokeHex;
    public string StrokeHex
    {
        get => _strokeHex;
        set { _strokeHex = value; OnPropertyChanged(nameof(StrokeHex)); }
    }


    /// <summary>
    /// A new item starts with a stroke thickness of 2, full opacity and visible.
    /// </summary>
    private double _strokeThickness = 2;
    public double StrokeThickness
    {
        get => _strokeThickness;
        set { _strokeThickness = value; OnPropertyChanged(nameof(StrokeThickness)); }
    }


    private double _opacity = 1.0;
    public double Opacity
    {
        get => _opacity;
        set { _opacity = value; OnPropertyChanged(nameof(Opacity)); }
    }

    private bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible;
        set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
    }

    private int _zIndex;
    public int ZIndex
    {
        get => _zIndex;
        set { _zIndex = value; OnPropertyChanged(nameof(ZIndex)); }
    }

    /// <summary>
    /// Selection is a runtime state only; CloneForPaste does not copy it, so a pasted copy starts
    /// unselected.
    /// </summary>
    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
    }

    private string _boundEntityId;
    public string BoundEntityId
    {
        get => _boundEntityId;
        set { _boundEntityId = value; OnPropertyChanged(nameof(BoundEntityId)); }
    }

    private bool _isLinear = false;
    public bool IsLinear
    {
        get => _isLinear;
        set
        {
            _isLinear = value;
            OnPropertyChanged(nameof(IsLinear));
            OnPropertyChanged(nameof(LengthMeters));
        }
    }

    public double LengthMeters
    {
        get
        {
            if (!IsLinear) return 0;
            const double UnitsPerMeter = 100.0;
            return Math.Max(Width, Height) / UnitsPerMeter;
        }
    }

    /// <summary>
    /// Copies the visual and binding properties and moves the copy by the given offsets. ZIndex is
    /// set one higher so the copy stacks above its source. IsSelected is left false.
    /// </summary>
    public DiagramItem CloneForPaste(string newId, double offsetX, double offsetY)
    {
        return new DiagramItem
        {
            ItemId = newId,
            TemplateId = TemplateId,
            Kind = Kind,
            Name = Name,
            X = X + offsetX,
            Y = Y + offsetY,
            Width = Width,
            Height = Height,
            FillHex = FillHex,
            StrokeHex = StrokeHex,
            StrokeThickness = StrokeThickness,
            Opacity = Opacity,
            IsVisible = IsVisible,
            ZIndex = ZIndex + 1,
            BoundEntityId = BoundEntityId,
            IsLinear = IsLinear
        };
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Every caller passes an explicit name, so CallerMemberName only supplies a name when none is
    /// given.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string prop = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
}
