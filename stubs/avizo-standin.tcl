# Stand-in for the remote 3D analysis program's Tcl command port, to try and test the plug-in on
# one machine. It listens on port 7175 and evaluates the Tcl that arrives in a real interpreter;
# the remote program's commands that the plug-in sends are written below as procs. Standard input
# is its console: what its user types there is evaluated too, as in the remote program's console;
# the stand-in ends with its console.
# Start: tclsh stubs/avizo-standin.tcl

# Loaded data objects, by name: their voxel size, "XxYxZ".
array set objects {}

# all -visible: the names of the objects shown; every loaded object is.
proc all {args} {
    return [lsort [array names ::objects]]
}

# app send message host port: the message to host:port, on a connection closed at its end.
proc app {subcommand message host port} {
    if {$subcommand ne "send"} {
        error "app: unknown subcommand $subcommand"
    }
    set channel [socket $host $port]
    fconfigure $channel -translation lf -encoding utf-8
    puts -nonewline $channel $message
    close $channel
}

# Width and height in pixels, read from a BMP or TIFF header.
proc imageSize {path format} {
    set file [open $path rb]
    set header [read $file 8]
    if {$format eq "-bmp"} {
        seek $file 18
        binary scan [read $file 8] ii width height
        close $file
        return [list $width [expr {abs($height)}]]
    }
    set s [expr {[string range $header 0 1] eq "II" ? "s" : "S"}]
    set i [expr {$s eq "s" ? "i" : "I"}]
    binary scan $header x4${i}u directory
    seek $file $directory
    binary scan [read $file 2] ${s}u count
    for {set n 0} {$n < $count} {incr n} {
        set entry [read $file 12]
        binary scan $entry ${s}u${s}u tag type
        binary scan $entry x8[expr {$type == 3 ? "${s}u" : "${i}u"}] value
        set size($tag) $value
    }
    close $file
    return [list $size(256) $size(257)]
}

# load -unit u -bmp|-tif +box x0 x1 y0 y1 z0 z1 +mode m path: a data object named after the file,
# whose voxel size spreads the box over the image's pixels.
proc load {args} {
    set path [lindex $args end]
    set format [lindex $args [lsearch -regexp $args {^-(bmp|tif)$}]]
    set at [lsearch $args +box]
    lassign [lrange $args [expr {$at + 1}] [expr {$at + 6}]] x0 x1 y0 y1 z0 z1
    lassign [imageSize $path $format] width height
    set name [file tail $path]
    set ::objects($name) [format %.10gx%.10gx%.10g [expr {double($x1 - $x0) / max(1, $width - 1)}] \
        [expr {double($y1 - $y0) / max(1, $height - 1)}] [expr {double($z1 - $z0)}]]
    interp alias {} $name {} dataObject $name
    return $name
}

# The commands of a data object: select, deselect, Voxelsize getValue.
proc dataObject {name args} {
    switch -- $args {
        select - deselect {
            return
        }
        "Voxelsize getValue" {
            return $::objects($name)
        }
    }
    error "$name: unknown command $args"
}

# remove -all: every object is removed.
proc remove {what} {
    if {$what ne "-all"} {
        error "remove: unknown argument $what"
    }
    foreach name [array names ::objects] {
        interp alias {} $name {}
    }
    array unset ::objects *
}

# Runs each complete command read from a channel at the global level.
proc receive {channel} {
    while {[gets $channel line] >= 0} {
        append ::pending($channel) $line \n
        if {[info complete $::pending($channel)]} {
            if {[catch {uplevel #0 $::pending($channel)} result]} {
                puts "error: $result"
            } elseif {$result ne ""} {
                puts $result
            }
            set ::pending($channel) ""
        }
    }
    if {[eof $channel]} {
        if {$channel eq "stdin"} {
            exit
        }
        close $channel
        unset ::pending($channel)
    }
}

proc accept {channel host port} {
    fconfigure $channel -blocking 0 -encoding utf-8
    set ::pending($channel) ""
    fileevent $channel readable [list receive $channel]
}

socket -server accept 7175
set pending(stdin) ""
fconfigure stdin -blocking 0
fileevent stdin readable [list receive stdin]
puts "Listening on port 7175."
vwait forever
